#!/bin/sh
# Starts the payment launcher (046) with the IIS Express stand-in (stubs/IisExpress), which serves the launcher's folder
# with stubs/Xsp4's xsp4. Mono answers "" for ProgramFiles(x86)/ProgramFiles, so the launcher looks for
# `IIS Express\iisexpress.exe` in its working folder: File.Exists reads that as one file name with a backslash in it,
# Process.Start as iisexpress.exe in a folder `IIS Express`; both are made here, as links to the stand-in.
# Needs a display (xvfb-run) and, for the tray icon and its menu, a system tray (trayer). NOBUILD=1 skips the builds.
set -e
cd "$(dirname "$0")/.."
root=$PWD
if [ -z "$NOBUILD" ]; then
  dotnet build stubs/IisExpress/IisExpress.csproj -nologo -v q >/dev/null
  dotnet build 046_GalbemexPaymentLauncher/Galbemex.Payment.Launcher.csproj -nologo -v q >/dev/null
fi
stubs/Xsp4/xsp4 --version >/dev/null    # makes the patched xsp4 once
cd 046_GalbemexPaymentLauncher/bin/Debug
mkdir -p "IIS Express"; chmod +x "$root/stubs/IisExpress/bin/Debug/iisexpress.exe"
ln -sf "$root/stubs/IisExpress/bin/Debug/iisexpress.exe" "IIS Express/iisexpress.exe"
ln -sf "$root/stubs/IisExpress/bin/Debug/iisexpress.exe" "IIS Express\\iisexpress.exe"
XSP4=$root/stubs/Xsp4/bin/gac/lib/mono/gac/xsp4/4.2.0.0__0738eb9f132ed756/xsp4.exe MONO_GAC_PREFIX=$root/stubs/Xsp4/bin/gac \
  exec mono Galbemex.Payment.Launcher.exe
