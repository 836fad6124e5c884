#!/usr/bin/env bash
# Starts the stand-in for the controller's FTP service (FtpService.cs) on 127.0.0.1:21, serving the device
# root to the user and password that the PC tool sends. Does nothing when it is already listening.
# Prints the process id of the service it started.
set -euo pipefail
repo="$(cd "$(dirname "$0")/../.." && pwd)"
up() { (exec 3<>/dev/tcp/127.0.0.1/21) 2>/dev/null; }
up && exit 0
[ -f "$repo/bin/FtpService.exe" ] || dotnet build "$repo/stubs/ftp/FtpService.csproj" -nologo -v q >&2
setsid nohup mono "$repo/bin/FtpService.exe" 127.0.0.1 21 / '<FTP_USER>' '<FTP_PASSWORD>' >/dev/null 2>&1 &
pid=$!
for i in $(seq 50); do up && { echo $pid; exit 0; }; sleep 0.1; done
echo "FTP service did not start" >&2
exit 1
