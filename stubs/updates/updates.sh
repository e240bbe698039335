#!/bin/bash
# Stand-in for the TorsaNex update server (updates.example), which is not here. The server only
# serves files, so Debian's python3 (python3 -m http.server) serves them; this script makes them
# as both programs' Check for Updates reads them and starts/stops the server:
#   TorsaNexinal_Index_LINUX.txt (WinUI) and TorsaNexinal_Index_LIN.txt (WinUInative), whose first
#   line is "<package file> <md5>"; the package name split by '_' has the version at [3].
#   The package is a zip holding the installer each program starts after extracting it on Linux:
#   "TorsaNex." (WinUI) or "TorsaNex" (WinUInative), here a shell script that only says so.
#   updates.sh make DIR VERSION     index files and packages of VERSION in DIR
#   updates.sh start DIR PORT       serve DIR on http://127.0.0.1:PORT/ (pid file in DIR)
#   updates.sh stop DIR
# Point the programs at it with the config key SoftwareUpdateServer = http://127.0.0.1:PORT/
set -e
PY=/usr/bin/python3

case "$1" in
make)
    DIR=$2; VER=$3
    mkdir -p "$DIR"
    TMP=$(mktemp -d)
    for OS in LINUX:TorsaNex. LIN:TorsaNex; do
        NAME=${OS#*:}; OS=${OS%:*}
        PKG=TorsaNexinal_TorsaNex_${OS}_$VER.zip
        printf '#!/bin/sh\necho "TorsaNex %s installer stand-in: nothing to install."\n' "$VER" > "$TMP/$NAME"
        chmod +x "$TMP/$NAME"
        rm -f "$DIR/$PKG"
        $PY -m zipfile -c "$DIR/$PKG" "$TMP/$NAME"
        printf '%s %s\n' "$PKG" "$(md5sum < "$DIR/$PKG" | cut -d' ' -f1)" > "$DIR/TorsaNexinal_Index_$OS.txt"
    done
    rm -rf "$TMP"
    ;;
start)
    DIR=$2; PORT=$3
    $PY -m http.server "$PORT" --bind 127.0.0.1 --directory "$DIR" > "$DIR/.server.log" 2>&1 &
    echo $! > "$DIR/.server.pid"
    for i in $(seq 50); do
        (exec 3<>/dev/tcp/127.0.0.1/"$PORT") 2>/dev/null && exit 0
        sleep 0.1
    done
    echo "update server did not start, see $DIR/.server.log" >&2
    exit 1
    ;;
stop)
    DIR=$2
    [ -f "$DIR/.server.pid" ] && kill "$(cat "$DIR/.server.pid")" 2>/dev/null || true
    rm -f "$DIR/.server.pid"
    ;;
*)
    sed -n '2,12p' "$0" >&2
    exit 2
    ;;
esac
