#!/usr/bin/env bash
# Builds everything and runs every test: the xunit tests, then the browser tests against the
# device stand-in and the GUI, both on 127.0.0.1.
set -euo pipefail
cd "$(dirname "$0")"
command -v chromium >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq chromium; }
(cd tests/e2e && npm ci --no-audit --no-fund)
dotnet build cyretix.slnx
dotnet test cyretix.slnx --no-build

setsid dotnet run --no-build --project webguicyretix/src/web_gui_cyretix -- --urls http://127.0.0.1:5000 > /tmp/cyretix-gui.log 2>&1 &
gui=$!
trap 'kill -- -$gui 2>/dev/null || true' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/5000) 2>/dev/null; do
  kill -0 $gui 2>/dev/null || { cat /tmp/cyretix-gui.log; exit 1; }
  sleep 1
done
node --test --test-concurrency=1 tests/e2e/
