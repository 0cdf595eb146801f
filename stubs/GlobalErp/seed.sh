#!/bin/bash
# Seeds the Global ERP company database GlobalDemo (seed.sql beside this script) on the MariaDB under the SQL
# Server stand-in (stubs/SqlServer; run its start.sh first). Drops and makes the database again each time.
set -e
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
mariadb --protocol=socket -uroot --default-character-set=utf8mb4 <"$here/seed.sql"
