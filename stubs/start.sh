#!/bin/bash
# Starts the stand-ins (see README): builds the SQL Server stand-in's database from the launcher's
# schema and the sample rows, then starts the WBDO stand-in web server in the background.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=${SQLSERVER_STANDIN_DIR:-${XDG_DATA_HOME:-$HOME/.local/share}/SqlServerStandIn}
python3 "$here/SqlServer/build-db.py" "$dir/Precision_App_Config.db" \
    "$here/../PrecisionWbdoLauncher/src/Data/schema.sql" "$here/SqlServer/sample-data.sql"
echo "SQL Server stand-in database: $dir/Precision_App_Config.db"
bash "$here/stop.sh"
SQLSERVER_STANDIN_DIR=$dir nohup python3 "$here/wbdo/server.py" > "${TMPDIR:-/tmp}/wbdo-standin.log" 2>&1 &
echo $! > "${TMPDIR:-/tmp}/wbdo-standin.pid"
for _ in $(seq 50); do
    python3 -c "import urllib.request; urllib.request.urlopen('http://127.0.0.1:8080/_standin/sessions')" 2>/dev/null && exit 0
    sleep 0.2
done
echo "WBDO stand-in did not start; see ${TMPDIR:-/tmp}/wbdo-standin.log" >&2
exit 1
