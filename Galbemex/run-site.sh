#!/bin/sh
# Starts the payment web administration (007, with the terminal 006) under xsp4 on port ${PORT:-18460}, with the
# Netaxept and Posten stand-ins on the ports the terminal configuration, Web.config and the followup configs name
# (${NETAXEPT_PORT:-18462}, ${POSTEN_PORT:-18461}; other ports are written into the site's copies).
# The web root is assembled in $SITE (default /tmp/evvilix-paymentweb; not under a bin/ folder, which ASP.NET on Mono refuses to serve),
# with the followup configs (Base/Posten/Bbs.config) imported for this machine. The stand-ins hold one authorized payment
# for each followup client's merchant (Posten 1001 transaction 7100001 ref F1, Netaxept 2002 transaction F2, 100.00 NOK)
# for the followup test page. NOBUILD=1 skips the builds. Stop with Ctrl+C or kill (SIGTERM): the stand-ins stop too.
# With a command (run-site.sh CMD ARGS...), CMD runs in the web root in place of xsp4 (046's start.sh: the launcher).
set -e
cd "$(dirname "$0")/.."
root=$PWD
if [ -z "$NOBUILD" ]; then
  dotnet build Galbemex/Galbemex.csproj -nologo -v q >/dev/null
  dotnet build stubs/Netaxept/Netaxept.csproj -nologo -v q >/dev/null
  dotnet build stubs/PostenFollowup/PostenFollowup.csproj -nologo -v q >/dev/null
fi
site=${SITE:-/tmp/evvilix-paymentweb}
nets=${NETAXEPT_PORT:-18462}
posten=${POSTEN_PORT:-18461}
ports="s|127.0.0.1:18462/|127.0.0.1:$nets/|g; s|127.0.0.1:18461/|127.0.0.1:$posten/|g"
mkdir -p $site/bin $site/App_Data $site/UI/Controls
cp -r Galbemex/Site/. $site/
sed -i "$ports" $site/Web.config
cp Galbemex/bin/Debug/*.dll Galbemex/bin/Debug/Payment.config Galbemex/bin/Debug/Payment.lic $site/bin/
if [ ! -f $site/bin/Config/Base.config ]; then
  mkdir -p $site/bin/Config && cp Galbemex/bin/Debug/Config/*.config $site/bin/Config/
  sed -i "$ports" $site/bin/Config/*.config
  stubs/PaymentSetup/setup.sh $site/bin $site/bin/Config >/dev/null
fi
cp Galbemex.Payment.Terminal/src/UI/Controls/ConfigurationControl.ascx $site/UI/Controls/
if [ ! -f $site/App_Data/TerminalConfiguration.xml ]; then
  sed "$ports" Galbemex.Payment.Terminal/Config/TerminalConfiguration.xml > $site/App_Data/TerminalConfiguration.xml
fi
(cd stubs/Netaxept/bin/Debug && exec mono Netaxept.exe --port $nets --merchant 12002835:Netaxept-token --merchant 2002:bbs-token --authorized 2002:F2:10000:NOK) &
standins=$!
(cd stubs/PostenFollowup/bin/Debug && exec mono PostenFollowup.exe --port $posten --merchant 1234:Posten-secret --merchant 1001:posten-secret --authorized 1001:7100001:F1:10000:NOK:CARD) &
standins="$standins $!"
trap 'kill $standins $xsp 2>/dev/null || true' EXIT INT TERM
# The stand-in makes its certificate on its first start.
for i in $(seq 1 60); do [ -f stubs/Netaxept/bin/Debug/netaxept-standin.pem ] && break; sleep 0.5; done
# xsp4's process (Mono's BTLS) trusts the Netaxept stand-in's self-signed certificate: cert-sync puts its PEM into
# this user's Mono trust store (~/.config/.mono/new-certs/Trust).
cert-sync --quiet --user stubs/Netaxept/bin/Debug/netaxept-standin.pem
cd $site
if [ $# -gt 0 ]; then "$@" & else MONO_IOMAP=all $root/stubs/Xsp4/xsp4 --address 127.0.0.1 --port ${PORT:-18460} --root $site --nonstop & fi
xsp=$!
wait $xsp
