#!/usr/bin/env bash
# Starts the licence web service stand-in (it refuses every call) on 127.0.0.1:18080.
set -eu
cd "$(dirname "$0")/.."
if ! (exec 3<>/dev/tcp/127.0.0.1/18080) 2>/dev/null; then
    nohup python3 stubs/LicenceService/licence_service.py 18080 >/tmp/licence_service.log 2>&1 &
    for i in $(seq 1 50); do (exec 3<>/dev/tcp/127.0.0.1/18080) 2>/dev/null && break; sleep 0.1; done
fi
