#!/usr/bin/env bash
# Starts the crawler administration front end on this machine and does the hosts' part, no more:
# builds, starts the SQL Server stand-in, makes the install package, and runs both installers
# through the installer host stand-in. Ends what it started when it ends.
set -euo pipefail
cd "$(dirname "$0")"
home=${CRAWL_HOME:-/tmp/crawlhost}
export MONO_IOMAP=all ProgramFiles=$home/ProgramFiles PATH=$PWD/stubs/osql:$PATH

dotnet build CrawlAdmin.slnx -nologo -v q
rm -rf "$home/data" "$home/package" "$home/ProgramFiles"
mkdir -p "$home/package"
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
trap 'exit 1' INT TERM

dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --address 127.0.0.1 --port 1433 --data "$home/data" &
until (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; do sleep 0.2; done

# The install package: what the custom actions find in their target folder.
cp 001_InstallDB/CrawlConfigDB.dat "$home/package/"
cp stubs/STSADM/bin/Debug/net48/STSADM.exe "$home/package/STSADM.EXE"
gcab -c -n "$home/package/crawlwebpart.cab" 002_CrawlSetting/bin/Debug/net48/CrawlSetting.dll
cp -r 002_CrawlSetting/ConfigPages "$home/package/"
cp -r stubs/ProgramFiles "$ProgramFiles"

installutil="mono stubs/installutil/bin/Debug/net48/InstallUtil.exe"
$installutil /targetdir="$home/package/" /dbname=CrawlDB /server=127.0.0.1 /user=sa /pwd=crawl 001_InstallDB/bin/Debug/net48/InstallDB.dll
$installutil /targetdir="$home/package/" 003_InstallWebPart/bin/Debug/net48/InstallWebPart.dll

echo "Started: SQL Server stand-in on 127.0.0.1:1433, installed into $home (Ctrl-C stops it)"
wait
