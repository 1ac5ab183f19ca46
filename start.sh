#!/usr/bin/env bash
# Starts SkypeSedator on Linux: builds what is missing, gives Mono's registry Skype's entries
# (stubs/registry.sh) and runs the program on $DISPLAY, on a new Xvfb when there is none.
# The arguments go to the program.
here=$(dirname "$0")
out=$here/src/bin/Debug/net48
[ -e "$out/SkypeSedator.exe" ] && [ -e "$out/libuser32.so" ] && [ -e "$out/Skype" ] || make -C "$here" || exit 1
bash "$here/stubs/registry.sh" || exit 1
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:77
    Xvfb $DISPLAY -screen 0 1024x768x24 -noreset &
    sleep 1
fi
exec mono "$out/SkypeSedator.exe" "$@"
