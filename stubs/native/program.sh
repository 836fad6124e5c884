#!/bin/sh
# Stand-in for the device's own programs in \Windows that the code starts (explorer.exe and cmd.exe from SB's keys,
# calibrate.exe / pm-tchcalib.exe from the touch adjustment): drives.sh puts a copy under each name. Started, it
# notes its name and arguments in the device log, as the native stand-ins note a device request, and ends.
d="${CE_DEVICE_DIR:-/tmp/cedevice}"
mkdir -p "$d" && echo "$(date '+%F %T') [$$] $(basename "$0") started $*" >> "$d/device.log"
