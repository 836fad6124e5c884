#!/usr/bin/env bash
# Stand-in for the controller's drives: lays out \DiskC, \DiskC2, \DiskA, \USBDisk, \Windows and
# \Hard Disk as folders at the file-system root, so that the code's backslash paths work under
# MONO_IOMAP=all, and links the resource tree that ships in the repo (res/) into \DiskC.
# Usage: stubs/drives.sh [--clean]   (--clean empties the drives first; the resource tree stays)
set -euo pipefail
repo="$(cd "$(dirname "$0")/.." && pwd)"
if [ "${1:-}" = --clean ]; then
  rm -rf /DiskC /DiskC2 /DiskA /USBDisk /USBDISK "/Hard Disk"
fi
mkdir -p /DiskC/OpenCNC/NcFiles /DiskC/OpenCNC/Data /DiskC/OpenCNC/Ladder /DiskC/OpenCNC/Macro \
         /DiskC/OpenCNC/Reg /DiskC/OpenCNC/Log /DiskC/Shared/DOTNET /DiskC/UserTmp \
         /DiskC2 /DiskA /USBDisk /Windows "/Hard Disk"
# The PC tool's own folders on the PC it runs on (<ProgramFiles> is empty under Mono; c:\ is the folder /c:).
mkdir -p /Ralmerio/30GM/OpenCNC/NcFiles "/c:/RALMERIO/30GM/Motion_Programs"
# The device's USB disk is named both \USBDisk and \USBDISK by the code.
[ -e /USBDISK ] || ln -s /USBDisk /USBDISK
# The shipped resource tree (Std layer) is read where the stand-in's LookupDirs puts it.
"$repo/stubs/WinCE/registry.sh"
ln -sfn "$repo/res" /DiskC/MMIRes
# The PC tool asks the FTP service for \DiskC\OpenCnc: the same folder.
[ -e /DiskC/OpenCnc ] || ln -s OpenCNC /DiskC/OpenCnc
