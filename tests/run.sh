#!/usr/bin/env bash
# Installs and starts what the tests need (mosquitto on 127.0.0.1:$MQTT_PORT), builds the solution and runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
export MQTT_PORT="${MQTT_PORT:-1883}"
if ! command -v mosquitto >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mosquitto mosquitto-clients >/dev/null
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/"$MQTT_PORT") 2>/dev/null; then
  printf 'listener %s 127.0.0.1\nallow_anonymous true\n' "$MQTT_PORT" > /tmp/mosquitto-tests.conf
  mosquitto -d -c /tmp/mosquitto-tests.conf
  sleep 1
fi
dotnet build EnterpriseApplications.slnx
dotnet test EnterpriseApplications.slnx --no-build
