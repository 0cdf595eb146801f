#!/bin/bash
# Starts the stand-in for Microsoft SQL Server (stubs/SqlServer): MariaDB (installed beforehand,
# e.g. `apt-get install mariadb-server`; this script installs nothing) and, in the background
# under mono, the TDS server SqlServer.exe on 127.0.0.1 that runs what it receives on MariaDB.
# Idempotent: what already runs is left running.
#   MSSQL_SA_PASSWORD  password of the SQL login 'sa' (default: Evvilix.sa.1)
#   MSSQL_PORT         TDS port (default 1433)
#   MARIADB_PORT       MariaDB port (default 3306)
#   SQLSERVER_EXE      the built stand-in (default: bin/SqlServer.exe beside this script, made by
#                      `dotnet build` of the solution or of stubs/SqlServer/SqlServer.csproj)
#   SQLSERVER_LOGDIR   where the logs and the pid file go (default /tmp/sqlserver-standin)
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
sa_password="${MSSQL_SA_PASSWORD:-Evvilix.sa.1}"
port="${MSSQL_PORT:-1433}"
myport="${MARIADB_PORT:-3306}"
exe="${SQLSERVER_EXE:-$here/bin/SqlServer.exe}"
logdir="${SQLSERVER_LOGDIR:-/tmp/sqlserver-standin}"
mkdir -p "$logdir"

# MariaDB: sql_mode MSSQL ([bracketed] names), names without case like SQL Server's. A MariaDB
# already running without these settings (e.g. started by the package) is restarted with them.
if mariadb-admin --protocol=socket -uroot ping >/dev/null 2>&1 &&
   [ "$(mariadb --protocol=socket -uroot -N -e "SELECT FIND_IN_SET('MSSQL', @@GLOBAL.sql_mode) > 0 AND @@lower_case_table_names = 1")" != 1 ]; then
  mariadb-admin --protocol=socket -uroot shutdown
fi
if ! mariadb-admin --protocol=socket -uroot ping >/dev/null 2>&1; then
  if [ ! -d /var/lib/mysql/mysql ]; then
    mariadb-install-db --user=mysql --datadir=/var/lib/mysql >"$logdir/mariadb-install.log" 2>&1
  fi
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  nohup mariadbd --user=mysql --datadir=/var/lib/mysql --socket=/run/mysqld/mysqld.sock \
    --bind-address=127.0.0.1 --port="$myport" --skip-name-resolve \
    --sql-mode=MSSQL,NO_BACKSLASH_ESCAPES --lower-case-table-names=1 \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    >"$logdir/mariadb.log" 2>&1 &
  for i in $(seq 1 60); do
    mariadb-admin --protocol=socket -uroot ping >/dev/null 2>&1 && break
    sleep 0.5
  done
fi
mariadb --protocol=socket -uroot <"$here/setup.sql"
esc="${sa_password//\'/\'\'}"
mariadb --protocol=socket -uroot -e "CREATE USER IF NOT EXISTS 'sa'@'%' IDENTIFIED BY '$esc';
ALTER USER 'sa'@'%' IDENTIFIED BY '$esc';
GRANT ALL PRIVILEGES ON *.* TO 'sa'@'%' WITH GRANT OPTION;"

# The TDS server.
if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
  [ -f "$exe" ] || { echo "start.sh: $exe not built (dotnet build stubs/SqlServer)" >&2; exit 1; }
  nohup env MONO_IOMAP=all mono "$exe" --port "$port" --mariadb-port "$myport" >"$logdir/sqlserver.log" 2>&1 &
  pid=$!
  echo $pid >"$logdir/sqlserver.pid"
  for i in $(seq 1 60); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && exit 0
    kill -0 $pid 2>/dev/null || break
    sleep 0.5
  done
  echo "start.sh: the SQL Server stand-in did not start; see $logdir/sqlserver.log" >&2
  exit 1
fi
