#!/bin/bash
# Starts the stand-ins (see README): builds the SQL Server stand-in's database from the launcher's
# schema and the sample rows.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=${SQLSERVER_STANDIN_DIR:-$HOME/.local/share/SqlServerStandIn}
python3 "$here/SqlServer/build-db.py" "$dir/Precision_App_Config.db" \
    "$here/../002_PrecisionWbdoLauncher/src/Data/schema.sql" "$here/SqlServer/sample-data.sql"
echo "SQL Server stand-in database: $dir/Precision_App_Config.db"
