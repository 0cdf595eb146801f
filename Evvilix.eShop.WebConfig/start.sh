#!/bin/bash
# Starts the eShop Setup Wizard (002 + 032) under Mono. Builds nothing: run `dotnet build` first.
# IIS does not exist here: Mono's registry (MONO_REGISTRY_PATH) is given the values the wizard reads
# to find IIS 10 and the .NET Framework folder holding aspnet_regiis.exe (stubs/AspNetRegIis), and
# IIS's sites, folders and pools live in the file IIS_APPLICATIONHOST_CONFIG
# (stubs/Microsoft.Web.Administration). Without a DISPLAY the wizard runs under xvfb-run.
#   EVVILIX_REGISTRY            Mono registry folder (default /tmp/evvilix-registry)
#   IIS_APPLICATIONHOST_CONFIG  IIS stand-in state (default /tmp/evvilix-iis/applicationHost.config)
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
reg="${EVVILIX_REGISTRY:-/tmp/evvilix-registry}"
export MONO_REGISTRY_PATH="$reg"
export IIS_APPLICATIONHOST_CONFIG="${IIS_APPLICATIONHOST_CONFIG:-/tmp/evvilix-iis/applicationHost.config}"
export MONO_IOMAP=all
mkdir -p "$reg/LocalMachine/software/microsoft/inetstp" "$reg/LocalMachine/software/microsoft/.netframework"
echo '<values><value name="MajorVersion" type="int">10</value><value name="MinorVersion" type="int">0</value></values>' \
  >"$reg/LocalMachine/software/microsoft/inetstp/values.xml"
echo "<values><value name=\"InstallRoot\" type=\"string\">$here/../stubs/AspNetRegIis/bin/</value></values>" \
  >"$reg/LocalMachine/software/microsoft/.netframework/values.xml"
cd "$here/bin/Debug"
if [ -z "$DISPLAY" ]; then
  exec xvfb-run -a mono Evvilix.eShop.WebConfig.exe "$@"
fi
exec mono Evvilix.eShop.WebConfig.exe "$@"
