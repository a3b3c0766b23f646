#!/usr/bin/env bash
# Starts the crawler administration front end on this machine and does the hosts' part, no more:
# builds, starts the SQL Server stand-in, makes the install package, and runs both installers
# through the installer host stand-in, then serves LAYOUTS on 127.0.0.1:8080 with
# fastcgi-mono-server4 behind nginx. Ends what it started when it ends.
set -euo pipefail
cd "$(dirname "$0")"
home=${CRAWL_HOME:-/tmp/crawlhost}
export MONO_IOMAP=all ProgramFiles=$home/ProgramFiles PATH=$PWD/stubs/osql:$PATH

dotnet build CrawlAdmin.slnx -nologo -v q
rm -rf "$home/data" "$home/package" "$home/ProgramFiles" "$home/web"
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

# Serves LAYOUTS as the SharePoint host would, with the parts' assemblies in its bin.
layouts="$ProgramFiles/Common Files/Microsoft Shared/web server extensions/12/TEMPLATE/LAYOUTS"
mkdir -p "$layouts/bin" "$home/web/tmp"
cp 002_CrawlSetting/bin/Debug/net48/CrawlSetting.dll 002_CrawlSetting/bin/Debug/net48/Microsoft.SharePoint.dll "$layouts/bin/"
cat > "$home/web/nginx.conf" <<CONF
daemon off; pid $home/web/nginx.pid; error_log $home/web/nginx.err;
events {}
http {
  access_log off;
  client_body_temp_path $home/web/tmp; fastcgi_temp_path $home/web/tmp; proxy_temp_path $home/web/tmp;
  uwsgi_temp_path $home/web/tmp; scgi_temp_path $home/web/tmp;
  server {
    listen 127.0.0.1:8080; root "$layouts";
    location / {
      fastcgi_pass 127.0.0.1:9000; include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
fastcgi-mono-server4 "/applications=/:$layouts" /socket=tcp:127.0.0.1:9000 &
nginx -c "$home/web/nginx.conf" &
until curl -sf -o /dev/null http://127.0.0.1:8080/CrawlConfig.aspx; do sleep 1; done

echo "Started: Crawler Config at http://127.0.0.1:8080/CrawlConfig.aspx (Ctrl-C stops it)"
wait
