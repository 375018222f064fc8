#!/usr/bin/env bash
# Starts CDView on an image file: ./cdview.sh picture.png (needs Mono and an X display).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$here/src/CDView.csproj" --nologo -v q >/dev/null
exec mono "$here/src/bin/Debug/net48/CDView.exe" "$@"
