#!/bin/bash
# Starts and stops the stand-in for the instrument on the serial port (Program.cs): a socat
# pseudo-terminal pair with DIR/COM1 linked to one end and the device program on the other, so the
# programs, run with DIR as current directory, open their default port "COM1". Also builds the
# device program and ptyshim.so (the LD_PRELOAD shim Mono's SerialPort needs to open a pty).
#   device.sh start DIR [--config MMP1] [--serial SN12345] [--password admin]
#   device.sh stop DIR
#   device.sh build
# Each DIR is its own instance (pid files and logs in DIR); several can run at once.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)

build() {
    mkdir -p "$HERE/bin"
    exec 9>"$HERE/bin/.lock"
    flock 9
    if [ ! -f "$HERE/bin/ptyshim.so" ] || [ "$HERE/ptyshim.c" -nt "$HERE/bin/ptyshim.so" ]; then
        gcc -shared -fPIC -O2 -o "$HERE/bin/ptyshim.so" "$HERE/ptyshim.c" -ldl
    fi
    if [ ! -f "$HERE/bin/Device.dll" ] || [ "$HERE/Program.cs" -nt "$HERE/bin/Device.dll" ] || [ "$HERE/Device.csproj" -nt "$HERE/bin/Device.dll" ]; then
        dotnet build "$HERE/Device.csproj" -c Release -o "$HERE/bin" -nologo -v q >&2
    fi
    flock -u 9
    exec 9>&-
}

case "$1" in
build)
    build
    ;;
start)
    [ -n "$2" ] || { echo "usage: $0 start DIR [device options]" >&2; exit 2; }
    mkdir -p "$2"
    DIR=$(cd "$2" && pwd)
    shift 2
    build
    rm -f "$DIR/COM1" "$DIR/device.pty"
    socat pty,raw,echo=0,link="$DIR/COM1" pty,raw,echo=0,link="$DIR/device.pty" </dev/null >"$DIR/socat.log" 2>&1 &
    echo $! >"$DIR/socat.pid"
    for _ in $(seq 50); do [ -e "$DIR/COM1" ] && [ -e "$DIR/device.pty" ] && break; sleep 0.1; done
    (cd "$DIR" && exec dotnet "$HERE/bin/Device.dll" "$DIR/device.pty" "$@") </dev/null >"$DIR/device.log" 2>&1 &
    echo $! >"$DIR/device.pid"
    for _ in $(seq 100); do grep -q "ready on" "$DIR/device.log" 2>/dev/null && exit 0; sleep 0.1; done
    echo "device did not start, see $DIR/device.log" >&2
    exit 1
    ;;
stop)
    [ -n "$2" ] || { echo "usage: $0 stop DIR" >&2; exit 2; }
    for NAME in device socat; do
        if [ -f "$2/$NAME.pid" ]; then
            kill "$(cat "$2/$NAME.pid")" 2>/dev/null || true
            rm -f "$2/$NAME.pid"
        fi
    done
    rm -f "$2/COM1" "$2/device.pty"
    ;;
*)
    echo "usage: $0 start DIR [--config C] [--serial S] [--password P] | stop DIR | build" >&2
    exit 2
    ;;
esac
