#!/usr/bin/env bash
# Builds the service, installs its settings template when missing, and starts it (Enter quits).
set -e
cd "$(dirname "$0")"
dotnet build src/NetsuiteWebservice.csproj -c Release -nologo -v q
settingsFolder=/usr/share/SyviRa/NetsuiteWebservice
mkdir -p "$settingsFolder"
[ -f "$settingsFolder/app_template.db3" ] || sqlite3 "$settingsFolder/app_template.db3" < src/app_template.sql
exec mono src/bin/Release/net48/NetsuiteWebservice.exe
