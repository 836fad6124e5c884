#!/usr/bin/env bash
# Stand-in for the device's factory registry (Windows CE image): writes, where missing, the keys the code reads
# at start and cannot do without, in Mono's registry store (what OpenNETCF.Win32.RegistryKey's stand-in uses):
# HKLM\Hardware Platform (Platform's type initializer reads it; this machine is X86).
# Usage: stubs/WinCE/registry.sh   (honours MONO_REGISTRY_PATH like Mono does)
set -euo pipefail
store="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine"
mkdir -p "$store/hardware"
[ -e "$store/hardware/values.xml" ] || printf '<values>\n<value name="Platform"\ntype="string">X86</value>\n</values>\n' > "$store/hardware/values.xml"
