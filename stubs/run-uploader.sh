#!/usr/bin/env bash
# Stand-in for Windows' task scheduler on this machine: runs the uploader the way a scheduled
# task does, e.g. `stubs/run-uploader.sh "Docs/BackupFile"`. It starts Azurite (the Azure
# Storage emulator, blob service on 127.0.0.1:10000) and Python's SMTP debugging sink
# (127.0.0.1:2525) when they are not running, puts local.config beside the exe and runs the
# exe under Mono. Their data and the mails they get go to $TBOX_STUBS (default ~/.tbox-stubs).
# Azurite's accounts: its built-in devstoreaccount1, or AZURITE_ACCOUNTS=name:base64key.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
bin="$here/../AzureUploader/bin/Debug/net48"
state="${TBOX_STUBS:-$HOME/.tbox-stubs}"
up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

[ -f "$bin/ZenmezoAzureBackup.exe" ] || dotnet build "$here/../AzureUploader" > /dev/null
[ -d "$here/node_modules" ] || (cd "$here" && npm ci --no-audit --no-fund > /dev/null)
mkdir -p "$state"
if ! up 10000; then
  nohup "$here/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 \
    --location "$state/azurite" --skipApiVersionCheck > "$state/azurite.log" 2>&1 &
fi
if ! up 2525; then
  nohup python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:2525 > "$state/mails.log" 2>&1 &
fi
for _ in $(seq 100); do up 10000 && up 2525 && break; sleep 0.1; done
cp "$here/local.config" "$bin/local.config"
MONO_IOMAP=all exec mono "$bin/ZenmezoAzureBackup.exe" "$@"
