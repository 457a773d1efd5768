#!/usr/bin/env bash
# Builds the service and the NetSuite stand-in, starts the stand-in with its sample data, installs the
# settings when missing, points their NetSuite settings at the stand-in, and starts the service (Enter quits).
set -e
cd "$(dirname "$0")"
dotnet build src/NetsuiteWebservice.csproj -c Release -nologo -v q
dotnet build stubs/NetsuiteStandIn/NetsuiteStandIn.csproj -c Release -nologo -v q
standInPort=8084
mono stubs/NetsuiteStandIn/bin/Release/net48/NetsuiteStandIn.exe $standInPort stubs/NetsuiteStandIn/sample-data.json &
trap 'kill $!' EXIT
settingsFolder=/usr/share/SyviRa/NetsuiteWebservice
mkdir -p "$settingsFolder"
[ -f "$settingsFolder/app_template.db3" ] || sqlite3 "$settingsFolder/app_template.db3" < src/app_template.sql
[ -f "$settingsFolder/app.db3" ] || cp "$settingsFolder/app_template.db3" "$settingsFolder/app.db3"
sqlite3 "$settingsFolder/app.db3" \
    ".parameter set :url 'http://localhost:$standInPort/services/NetSuitePort_2021_1'" \
    ".parameter set :account TSTDRV1234567" \
    ".parameter set :consumerKey standin-consumer-key" \
    ".parameter set :consumerSecret standin-consumer-secret" \
    ".parameter set :token standin-token-id" \
    ".parameter set :tokenSecret standin-token-secret" \
    "UPDATE settings SET WebServiceNetsuiteURL = :url, WebServiceNetsuiteAccount = :account, WebServiceNetsuiteConsumerKey = :consumerKey, WebServiceNetsuiteConsumerSecret = :consumerSecret, WebServiceNetsuiteToken = :token, WebServiceNetsuiteTokenSecret = :tokenSecret"
mono src/bin/Release/net48/NetsuiteWebservice.exe
