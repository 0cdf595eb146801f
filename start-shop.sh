#!/bin/bash
# Starts the whole web shop on this machine: MariaDB and the SQL Server stand-in (stubs/SqlServer), the Business
# ERP's stand-in databases (stubs/BusinessErp, first start only), the SMTP stand-in (stubs/Smtp), the Fusion server
# (043, console mode) with the eShop adapter (034) and the Business ERP adapter (044), a shop created as the setup
# wizard creates one (stubs/ShopSetup: eShop.System/CreateEshop; kept on later starts), and xsp4 (stubs/Xsp4) on the
# shop's web root (040's Site/ markup + bin/). Open http://127.0.0.1:${SHOP_PORT:-18480}/main.aspx in a browser.
#   SHOP_DIR    working folder (default /tmp/evvilix-shop): fusion/ (the server's home), web/ (the web root), mails/, logs
#   SHOP_PLUGINS  which built plug-ins go into the web root's Plugins/ (a glob of their folder names; default all)
#   SHOP_BUILD  0 starts what is built without building the solution first (default 1)
#   SHOP_PORT   the web shop's port (default 18480); SMTP_PORT the SMTP stand-in's port (default 2525)
#   SHOP_ADDRESS  the address xsp4 listens on (default 127.0.0.1; 0.0.0.0 lets other addresses reach the shop)
#   MSSQL_SA_PASSWORD  the SQL login 'sa' (default Evvilix.sa.1); SHOP_NAME the shop's client name (default WebShop)
#   SHOP_ADMIN_PASSWORD  the password of the shop's web user "administrator" made with the shop (default admin)
#   SHOP_ERP    the shop's ERP: Business (default; stubs/BusinessErp, adapter 044) or Global (the company "Demo AS" of
#               stubs/GlobalErp, adapter 045 with the Global server stand-in stubs/GlobalServer); a shop keeps its ERP
# The Fusion server listens on the first port of FusionClient.FusionPorts (6792), which the shop's client tries first.
# Everything runs in the background; `start-shop.sh stop` ends the processes this script started (by their pid files).
set -e
root="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
work="${SHOP_DIR:-/tmp/evvilix-shop}"
port="${SHOP_PORT:-18480}"
address="${SHOP_ADDRESS:-127.0.0.1}"
smtp_port="${SMTP_PORT:-2525}"
sa="${MSSQL_SA_PASSWORD:-Evvilix.sa.1}"
name="${SHOP_NAME:-WebShop}"
erp="${SHOP_ERP:-Business}"
export MONO_IOMAP=all
mkdir -p "$work"

stop() {
  local name
  for name in xsp4 fusion smtp; do
    if [ -f "$work/$name.pid" ]; then
      kill -- "-$(cat "$work/$name.pid")" 2>/dev/null || kill "$(cat "$work/$name.pid")" 2>/dev/null || true
      rm -f "$work/$name.pid"
    fi
  done
}
if [ "$1" = stop ]; then stop; exit 0; fi
stop

# A process group of its own, so that stop ends the process and its children.
background() { local name=$1; shift; setsid "$@" >"$work/$name.log" 2>&1 < /dev/null & echo $! >"$work/$name.pid"; }
wait_port() { for i in $(seq 1 ${2:-120}); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.5; done; return 1; }

echo "Building..."
[ "${SHOP_BUILD:-1}" = 0 ] || dotnet build "$root/Evvilix.slnx" -nologo -v q >/dev/null

echo "SQL Server stand-in (MariaDB)..."
"$root/stubs/SqlServer/start.sh"
if [ ! -d "$work/fusion" ]; then
  # A first start: the ERP's stand-in databases anew, and no database or SQL login left from an earlier shop of this name.
  if [ "$erp" = Global ]; then "$root/stubs/GlobalErp/seed.sh"; else "$root/stubs/BusinessErp/seed.sh"; fi
  mariadb --protocol=socket -uroot -e "DROP DATABASE IF EXISTS \`$name\`; DROP USER IF EXISTS 'z$name'@'%'"
fi

echo "SMTP stand-in on $smtp_port (mails in $work/mails)..."
background smtp mono "$root/stubs/Smtp/bin/Debug/SmtpStub.exe" "$smtp_port" "$work/mails"

echo "Fusion server with the eShop and $erp adapters..."
mkdir -p "$work/fusion"
adapter=Evvilix.Integration.Business.Adapter
[ "$erp" = Global ] && adapter="Evvilix.Integration.Global.Adapter stubs/GlobalServer"
# Programs and adapters anew on each start; Config/ only where missing (the server keeps its users there).
for part in Evvilix.Fusion.Service Evvilix.eShop.Adapter $adapter; do
  tar -C "$root/$part/bin/Debug" --exclude=./Config -cf - . | tar -C "$work/fusion" -xf -
  mkdir -p "$work/fusion/Config" && cp -rn "$root/$part/bin/Debug/Config/." "$work/fusion/Config/" 2>/dev/null || true
done
# No licence exists (none is made): the adapter's License folder gets a file that is no licence, so the creation's
# copy step runs and every licence check refuses (administrator jobs run; other logons meet the licence check).
[ -f "$work/fusion/eShop.adapter/License/evvilix.zlic" ] || echo "no licence" >"$work/fusion/eShop.adapter/License/evvilix.zlic"
sed -i "s|<MailServerPort>[0-9]*</MailServerPort>|<MailServerPort>$smtp_port</MailServerPort>|" "$work/fusion/Config/FusionServer.config"
# Console mode reads keys from a terminal: script gives it one, and its input stays open.
for i in $(seq 1 120); do (exec 3<>/dev/tcp/127.0.0.1/6792) 2>/dev/null || break; sleep 1; done
(cd "$work/fusion" && background fusion bash -c 'sleep infinity | script -qfc "mono Evvilix.Fusion.Service.exe console" /dev/null')
for i in $(seq 1 120); do grep -q "(S)tats\|Press enter" "$work/fusion.log" 2>/dev/null && break; sleep 0.5; done
grep -q "(S)tats" "$work/fusion.log" || { echo "The Fusion server did not start (is port 6792 taken?); see $work/fusion.log" >&2; exit 1; }
wait_port 6792; sleep 2

echo "Web root $work/web..."
mkdir -p "$work/web/bin"
# Config/ only where missing: the admin's first-page wizards save into it.
tar -C "$root/Evvilix.eShop.Web.eShop/Site" --exclude=./Config -cf - . | tar -C "$work/web" -xf -
mkdir -p "$work/web/Config" && cp -rn "$root/Evvilix.eShop.Web.eShop/Site/Config/." "$work/web/Config/"
cp "$root/Evvilix.eShop.Web.eShop/bin/Debug/"*.dll "$work/web/bin/"
# The plug-ins, each in its folder under Plugins/ as PluginManager finds them (installed from the admin's plug-in page).
# The payment terminal's configuration (TerminalContext reads ~/App_Data/TerminalConfiguration.xml).
mkdir -p "$work/web/App_Data"
[ -f "$work/web/App_Data/TerminalConfiguration.xml" ] || cp "$root/Galbemex.Payment.Terminal/Config/TerminalConfiguration.xml" "$work/web/App_Data/"
mkdir -p "$work/web/Plugins"
for plugin in "$root"/*/bin/Plugins/${SHOP_PLUGINS:-*}/; do cp -r "$plugin" "$work/web/Plugins/"; done
# The scripts a plug-in names outside its folder: 021's CKEditor in the web root's Admin/Scripts/ckeditor.
cp -r "$root/Plugin.ProductInfoEditor/Admin" "$work/web/"

echo "Shop (created as the setup wizard does, or the one made before)..."
erp_args=(dbconnectionname=F0001)
# The Global server (the stand-in in the Fusion server's folder) and its company "Demo AS", whose database is GlobalDemo.
[ "$erp" = Global ] && erp_args=(dbconnectionname=GlobalDemo globalserver=localhost "globalcompany=Demo AS" globallogin=sa "globalpassword=$sa" globaldbowner=dbo)
mono "$root/stubs/ShopSetup/bin/Debug/ShopSetup.exe" "$work/web" "erp=$erp" "name=$name" "adminpassword=${SHOP_ADMIN_PASSWORD:-admin}" "url=http://127.0.0.1:$port/" \
  dbconnectionserver=127.0.0.1,1433 "${erp_args[@]}" dbconnectionlogin=sa "dbconnectionpassword=$sa" \
  zpiderdbserver=127.0.0.1,1433 zpiderdblogin=sa "zpiderdbpassword=$sa"

echo "xsp4 on http://127.0.0.1:$port/ ..."
(cd "$work/web" && background xsp4 "$root/stubs/Xsp4/xsp4" --address "$address" --port "$port" --root "$work/web" --nonstop)
wait_port "$port" 60 || { echo "xsp4 did not start; see $work/xsp4.log" >&2; exit 1; }
echo "The shop runs: http://127.0.0.1:$port/main.aspx (logs in $work; stop with: $0 stop)"
