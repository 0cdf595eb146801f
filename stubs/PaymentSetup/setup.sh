#!/bin/sh
# A stand-in for the Windows install step that left the payment configs DPAPI-protected for the
# machine they run on. DPAPI blobs only open on the machine that made them (Mono keeps its machine
# key under /etc/mono/certstore/keypairs, made on first use), so the shipped Base.config,
# Posten.config and Bbs.config hold their passwords, secret words and merchant ids in plain text.
# This imports them into <dir>/Config with the library's own ConfigCore.Import, the call the
# payment console's "4: Import config files" makes (backup, then save encrypted).
# Usage: stubs/PaymentSetup/setup.sh <built folder holding Payment.dll, Payment.Posten.dll, Payment.Bbs.dll> [<folder of the
# plain Base/Posten/Bbs.config to import; default the shipped ones>]
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
from=${2:+$(cd "$2" && pwd)}
cd "$1"
script=$(mktemp --suffix=.cs)
cat > "$script" <<EOS
Galbemex.Payment.Base.Config.GetConfig().Import("${from:-$root/Galbemex.Payment/Config}/Base.config");
Galbemex.Payment.Posten.Config.GetConfig().Import("${from:-$root/Galbemex.Payment.Posten/Config}/Posten.config");
Galbemex.Payment.Bbs.Config.GetConfig().Import("${from:-$root/Galbemex.Payment.Bbs/Config}/Bbs.config");
EOS
MONO_IOMAP=all csharp -r:System.Configuration.dll -r:Payment.dll -r:Payment.Posten.dll -r:Payment.Bbs.dll "$script"
rm -f "$script"
echo "Payment configs in $(pwd)/Config imported for this machine"
