#!/bin/bash
# Stops the WBDO stand-in web server that start.sh started.
pidfile="${TMPDIR:-/tmp}/wbdo-standin.pid"
[ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null
rm -f "$pidfile"
exit 0
