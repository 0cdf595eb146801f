#!/bin/sh
# Starts the payment launcher (046) with the IIS Express stand-in (stubs/IisExpress), which serves the launcher's folder
# with stubs/Xsp4's xsp4. That folder is the site: 007's web root as Galbemex/run-site.sh assembles it and starts its
# stand-ins ($SITE, default /tmp/evvilix-paymentlauncher), with the launcher's files put in it. Mono answers "" for
# ProgramFiles(x86)/ProgramFiles, so the launcher looks for
# `IIS Express\iisexpress.exe` in its working folder: File.Exists reads that as one file name with a backslash in it,
# Process.Start as iisexpress.exe in a folder `IIS Express`; both are made here, as links to the stand-in.
# Needs a display (xvfb-run) and, for the tray icon and its menu, a system tray (trayer). NOBUILD=1 skips the builds.
set -e
cd "$(dirname "$0")/.."
root=$PWD
if [ -z "$NOBUILD" ]; then
  dotnet build stubs/IisExpress/IisExpress.csproj -nologo -v q >/dev/null
  dotnet build Galbemex.Payment.Launcher/Galbemex.Payment.Launcher.csproj -nologo -v q >/dev/null
fi
stubs/Xsp4/xsp4 --version >/dev/null    # makes the patched xsp4 once
export SITE=${SITE:-/tmp/evvilix-paymentlauncher}
mkdir -p "$SITE/IIS Express"; chmod +x "$root/stubs/IisExpress/bin/Debug/iisexpress.exe"
(cd Galbemex.Payment.Launcher/bin/Debug && cp Galbemex.Payment.Launcher.* ApplicationHost.config *.dll "$SITE/")
ln -sf "$root/stubs/IisExpress/bin/Debug/iisexpress.exe" "$SITE/IIS Express/iisexpress.exe"
ln -sf "$root/stubs/IisExpress/bin/Debug/iisexpress.exe" "$SITE/IIS Express\\iisexpress.exe"
exec Galbemex/run-site.sh env MONO_IOMAP=all XSP4=$root/stubs/Xsp4/bin/gac/lib/mono/gac/xsp4/4.2.0.0__0738eb9f132ed756/xsp4.exe \
  MONO_GAC_PREFIX=$root/stubs/Xsp4/bin/gac mono Galbemex.Payment.Launcher.exe
