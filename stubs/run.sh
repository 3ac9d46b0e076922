#!/usr/bin/env bash
# Runs a command with the stand-ins in this folder: builds user32/libuser32.so (Windows' user32)
# and puts it on LD_LIBRARY_PATH, starts docsite/ (the documentation sites) and points http_proxy
# at it, sets MONO_IOMAP=all for frmHelp's backslash paths, and stops the site afterwards.
# Usage: bash stubs/run.sh COMMAND [ARGS...]
set -eu
here=$(cd "$(dirname "$0")" && pwd)
port=${DOCSITE_PORT:-8642}
gcc -shared -fPIC -o "$here/user32/libuser32.so" "$here/user32/user32.c"
python3 "$here/docsite/docsite.py" "$port" 2>/dev/null &
site=$!
trap 'kill $site' EXIT
until python3 -c "import socket; socket.create_connection(('127.0.0.1', $port))" 2>/dev/null; do kill -0 $site; sleep 0.2; done
export http_proxy="http://127.0.0.1:$port" MONO_IOMAP=all
export LD_LIBRARY_PATH="$here/user32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
"$@"
