#!/usr/bin/env bash
# Builds the program, the stand-ins and the tests, then runs the tests under Mono against the
# speech server stand-in, with Xvfb and openbox for the Windows Forms window of the dictation test.
# It stops only the processes that it started.
set -u
cd "$(dirname "$0")"
dotnet build TalTilWindows.slnx || exit 1

display=:$((90 + RANDOM % 100))
Xvfb "$display" -screen 0 1024x768x24 -nolisten tcp & xvfb=$!
sleep 1
DISPLAY=$display openbox & openbox=$!
dotnet stubs/SpeechServer/bin/Debug/net10.0/SpeechServer.dll anna:hemmelig > speech-server.log 2>&1 & server=$!
trap 'kill $server $openbox $xvfb 2>/dev/null' EXIT

for _ in $(seq 50); do
  (echo > /dev/tcp/127.0.0.1/8081) 2>/dev/null && break
  sleep 0.2
done
DISPLAY=$display dotnet test tests/TalTilWindows.Tests --no-build
