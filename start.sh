#!/usr/bin/env bash
# Builds the gateway, makes sure PostgreSQL and its database are up, and runs Gateway.Host.exe
# under Mono from its output folder (the stand-in add-ins are laid out in Plugins/ there).
set -e
cd "$(dirname "$0")"
bash db.sh
dotnet build -v q -nologo Gateway.Host/Gateway.Host.csproj
cd Gateway.Host/bin/Debug
exec mono Gateway.Host.exe "$@"
