#!/usr/bin/env bash
# Stand-in for the device's factory registry (Windows CE image): writes, where missing, the keys the code reads
# at start and cannot do without, in Mono's registry store (what OpenNETCF.Win32.RegistryKey's stand-in uses):
# HKLM\Hardware Platform (Platform's type initializer; this machine is X86), the FontLink\SystemLink key,
# the CNC identity that the kernel keeps there (SA reads it; the model is the SDK stand-in's, OpenCNC.ini),
# the NC folder of each disk id (Tools.CE.FTP.ConfigServer), the network adapter of an x86 and of an ARM image
# (NetworkSetting), the boot launch list HKLM\init (SB.exe; SB adds its own Depend53/Depend57 at the first boot),
# the touch drivers under HKLM\Drivers (Tools.Touch) and the ARM image's ImageWatchDog value.
# Usage: stubs/WinCE/registry.sh   (honours MONO_REGISTRY_PATH like Mono does)
set -euo pipefail
store="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine"
key() { # $1 = key path (lower case, '/'), $2 = the values, written only where the key has none
  mkdir -p "$store/$1"
  [ -e "$store/$1/values.xml" ] || printf '<values>\n%b</values>\n' "$2" > "$store/$1/values.xml"
}
key hardware '<value name="Platform"\ntype="string">X86</value>\n'
key software/microsoft/fontlink/systemlink ''
key software/calleno/opencnc/cnc '<value name="MachineType"\ntype="string">SIM-M</value>\n<value name="MachineModule"\ntype="string">SIM-M</value>\n<value name="SerialNo"\ntype="string"></value>\n<value name="KernelVersion"\ntype="string">1.0.0.1</value>\n'
for id in 0 1 2; do
  key software/calleno/opencnc/cnc/systemconfig/$id '<value name="NcFiles"\ntype="string">\\DiskC\\OpenCNC\\NcFiles</value>\n'
done
tcpip='<value name="IPAddress"\ntype="string-array">\n<string>127.0.0.1</string>\n</value>\n<value name="SubnetMask"\ntype="string-array">\n<string>255.0.0.0</string>\n</value>\n<value name="DefaultGateway"\ntype="string-array">\n<string></string>\n</value>\n<value name="EnableDHCP"\ntype="int">0</value>\n'
key comm/pci/e100ce1/parms/tcpip "$tcpip"
key comm/emac1/parms/tcpip "$tcpip"
key init '<value name="Launch20"\ntype="string">device.exe</value>\n<value name="Launch30"\ntype="string">gwes.exe</value>\n<value name="Depend30"\ntype="bytearray">FAA=</value>\n<value name="Launch50"\ntype="string">explorer.exe</value>\n<value name="Depend50"\ntype="bytearray">FAAeAA==</value>\n'
int() { printf '<value name="%s"\\ntype="int">%s</value>\\n' "$1" "$2"; }
str() { printf '<value name="%s"\\ntype="string">%s</value>\\n' "$1" "$2"; }
key drivers/builtin/pmser "$(int Index 2; str Dll pmser.dll; str Prefix PMT; int Order 3; int Port 1; int pmode 1; int Baudrate 19200; int MinADX 51; int MinADY 103; int MaxADX 888; int MaxADY 937)"
key drivers/builtin/touchkit1 "$(str Dll TouchKit.dll; int Order 1; str Prefix TKT; int Index 1; int Context 1)"
key drivers/touchkit "$(int RBSIZE 2048; int RBTIME 10000000; int FLAGS 1; int ZFilterThreshold 2048; int ZFilterBound 1048577; int SoundType 0)"
# An ARM image's watchdog value (Tools.ImageSetting: CncMon checks that it exists on ARM only).
key software/calleno "$(int ImageWatchDog 1)"
