#!/bin/bash
# Starts one of the two programs as a user would, against the stand-ins it needs: the instrument
# (stubs/device, its COM1 in the folder the program runs in) and the remote-access relay hub
# (stubs/relay, on 127.0.0.1:8092) and the update server (stubs/updates, on 127.0.0.1:8090, offering
# version 1.0.1.0), each unless one runs there already. Stops them when the program exits.
#   stubs/start.sh winui [install|pro]   WinUI (TorsaNex.exe) under Mono; under Xvfb when there is no display
#   stubs/start.sh eto [install]         the Eto program (MainClass) on the stand-in Eto platform
set -e
TOP=$(cd "$(dirname "$0")/.." && pwd)
PROGRAM=$1
shift || true
dotnet build "$TOP/TorsaNex.slnx" -nologo -v q >/dev/null
DIR="$TOP/run/$PROGRAM-$$"
bash "$TOP/stubs/device/device.sh" start "$DIR"
if ! (exec 3<>/dev/tcp/127.0.0.1/8092) 2>/dev/null; then
    dotnet "$TOP/stubs/relay/bin/Debug/net10.0/Relay.dll" 8092 >"$DIR/relay.log" 2>&1 &
    RELAY=$!
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/8090) 2>/dev/null; then
    bash "$TOP/stubs/updates/updates.sh" make "$DIR/updates" 1.0.1.0
    bash "$TOP/stubs/updates/updates.sh" start "$DIR/updates" 8090
fi
trap 'bash "$TOP/stubs/device/device.sh" stop "$DIR"; bash "$TOP/stubs/updates/updates.sh" stop "$DIR/updates"; [ -z "$RELAY" ] || kill $RELAY' EXIT
cd "$DIR"
case "$PROGRAM" in
winui)
    XVFB=()
    [ -n "$DISPLAY" ] || XVFB=(xvfb-run -a -s "-screen 0 1280x1024x24")
    LD_PRELOAD="$TOP/stubs/device/bin/ptyshim.so" "${XVFB[@]}" mono "$TOP/src/WinUI/bin/Debug/net48/TorsaNex.exe" "$@"
    ;;
eto)
    dotnet "$TOP/src/WinUInative.Mac/bin/Debug/net10.0/TorsaNex.dll" "$@"
    ;;
*)
    echo "usage: $0 winui|eto [arguments]" >&2
    exit 2
    ;;
esac
