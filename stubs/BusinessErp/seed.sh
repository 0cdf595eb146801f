#!/bin/bash
# Loads the stand-in of the Business ERP's databases (seed.sql: F0001, vbsys, Catalog) into the
# MariaDB that stubs/SqlServer/start.sh runs; the Business adapter reaches them through the SQL
# Server stand-in. Re-running it starts the databases over.
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
mariadb --protocol=socket -uroot <"$here/seed.sql"
