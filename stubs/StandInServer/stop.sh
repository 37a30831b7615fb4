#!/bin/sh
# Ends the stand-in server that start.sh started on PORT (default 48481).
pidfile=$HOME/.config/evroria-standin/server-${1:-48481}.pid
[ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null
rm -f "$pidfile"
