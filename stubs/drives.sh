#!/usr/bin/env bash
# Stand-in for the controller's drives: lays out \DiskC, \DiskC2, \DiskA, \USBDisk, \Windows and
# \Hard Disk as folders at the file-system root, so that the code's backslash paths work under
# MONO_IOMAP=all, and links the resource tree that ships in the repo (res/) into \DiskC.
# Usage: stubs/drives.sh [--clean]   (--clean first empties the drives, the device registry (Mono's
# LocalMachine store) and the native stand-ins' device state, as on a new controller; res/ stays)
set -euo pipefail
repo="$(cd "$(dirname "$0")/.." && pwd)"
if [ "${1:-}" = --clean ]; then
  rm -rf /DiskC /DiskC2 /DiskA /USBDisk /USBDISK "/Hard Disk" "${CE_DEVICE_DIR:-/tmp/cedevice}" \
         "${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine"
fi
mkdir -p /DiskC/OpenCNC/NcFiles /DiskC/OpenCNC/Data /DiskC/OpenCNC/Ladder /DiskC/OpenCNC/Macro \
         /DiskC/OpenCNC/Reg /DiskC/OpenCNC/Log /DiskC/Shared/DOTNET /DiskC/Shared/Windows /DiskC/UserTmp \
         /DiskC2 /DiskA /USBDisk /Windows "/Hard Disk"
# The PC tool's own folders on the PC it runs on (<ProgramFiles> is empty under Mono; c:\ is the folder /c:).
mkdir -p /Ralmerio/30GM/OpenCNC/NcFiles "/c:/RALMERIO/30GM/Motion_Programs"
# Mono's DirectoryInfo.Exists takes the tool's relative c:\RALMERIO\30GM\Motion_Programs as one name, unmapped.
[ -e '/c:\RALMERIO\30GM\Motion_Programs' ] || ln -s c:/RALMERIO/30GM/Motion_Programs '/c:\RALMERIO\30GM\Motion_Programs'
# The simulated controller's ladder program.
cp -n "$repo/stubs/DiskC/OpenCNC/Ladder/cnc.lad" /DiskC/OpenCNC/Ladder/
# The maker layer, where the screens write their customer settings.
mkdir -p /DiskC/OCRes/Common
# The programs that the code starts by their device path, where the device keeps them (copies: a test overwrites
# the exe): the kernel-server stand-in (boot and kernel server settings) and SA.exe (SB). Started so, a program's
# folder is / under Mono: it finds its DLLs through the starts' MONO_PATH and LD_LIBRARY_PATH (README).
cp -f "$repo/bin/OCAPIServer_WinCE.exe" "$repo/bin/Calleno.OpenCNC.dll" "$repo/bin/OpenCNC.ini" "$repo/bin/SA.exe" /DiskC/Shared/DOTNET/ 2>/dev/null || true
# The device's own programs in \Windows that the code starts (stubs/native/program.sh); the starts put \Windows on
# PATH, where Mono looks for a program started by name (explorer.exe, cmd.exe).
for p in explorer cmd calibrate pm-tchcalib; do install -m 755 "$repo/stubs/native/program.sh" /Windows/$p.exe; done
# The code spells \DiskC\Shared\DOTNET three ways; on the device they are one folder.
for d in Dotnet dotnet; do [ -e /DiskC/Shared/$d ] || ln -s DOTNET /DiskC/Shared/$d; done
# The kernel keeps Data\Param.dat (as 007's ParamUtil names it) and links the library's name param.dat to it.
# The device's USB disk is named both \USBDisk and \USBDISK by the code.
[ -e /USBDISK ] || ln -s /USBDisk /USBDISK
# The shipped resource tree (Std layer) is read where the stand-in's LookupDirs puts it.
"$repo/stubs/WinCE/registry.sh"
ln -sfn "$repo/res" /DiskC/MMIRes
# The PC tool asks the FTP service for \DiskC\OpenCnc: the same folder.
[ -e /DiskC/OpenCnc ] || ln -s OpenCNC /DiskC/OpenCnc
