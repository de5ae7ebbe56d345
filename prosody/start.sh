#!/bin/bash
# Starts prosody (the XMPP chat server) with prosody/prosody.cfg.lua, then creates the accounts given as
# user:password on the localhost virtual host, e.g.  prosody/start.sh alice:secret bob:secret
# Safe to run again: a running server is kept, and existing accounts get the given password.
# Data, pid file and log go to $PROSODY_DATA (default /tmp/ucc-prosody).
set -e
here=$(cd "$(dirname "$0")" && pwd)
config="$here/prosody.cfg.lua"
export PROSODY_DATA="${PROSODY_DATA:-/tmp/ucc-prosody}"
mkdir -p "$PROSODY_DATA/certs"

if ! prosodyctl --config "$config" status >/dev/null 2>&1; then
	if (echo >/dev/tcp/127.0.0.1/5222) 2>/dev/null; then
		echo "port 5222 is taken by another server (the distribution's prosody service? stop it first)" >&2
		exit 1
	fi
	prosody --config "$config" -D
	for _ in $(seq 50); do
		(echo >/dev/tcp/127.0.0.1/5222) 2>/dev/null && break
		sleep 0.2
	done
	(echo >/dev/tcp/127.0.0.1/5222) 2>/dev/null || { echo "prosody did not start, see $PROSODY_DATA/prosody.log" >&2; exit 1; }
fi

for account in "$@"; do
	prosodyctl --config "$config" register "${account%%:*}" localhost "${account#*:}"
done
echo "prosody is running on 127.0.0.1:5222 (domain localhost, rooms at chatrooms.localhost)"
