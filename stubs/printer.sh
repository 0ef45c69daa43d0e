#!/bin/sh
# Stand-in for the printer: starts CUPS and adds the queue Plotter, which throws its output away.
# Run as root.
set -e
if ! lpstat -r | grep -q 'is running'; then
    cupsd
    while ! lpstat -r | grep -q 'is running'; do sleep 1; done
fi
lpstat -p Plotter >/dev/null 2>&1 ||
    lpadmin -p Plotter -E -v file:///dev/null -m drv:///sample.drv/generic.ppd -o PageSize=A4
