-- Configuration of prosody, the XMPP chat server that the UC client's chat talks to during development and tests.
-- Start it with prosody/start.sh. Data, pid file and log go to the folder in PROSODY_DATA (default /tmp/ucc-prosody).
-- Only loopback is served; loopback counts as secure, so plain authentication works there without TLS.

local data_dir = ENV_PROSODY_DATA or "/tmp/ucc-prosody"

data_path = data_dir
pidfile = data_dir .. "/prosody.pid"
log = { info = data_dir .. "/prosody.log" }
certificates = data_dir .. "/certs" -- stays empty: no TLS

-- start.sh may run as root (CI containers): stay root instead of switching to the prosody user.
run_as_root = true

interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
secure_interfaces = { "127.0.0.1" }
c2s_require_encryption = false
allow_unencrypted_plain_auth = true

authentication = "internal_hashed"
storage = "internal"

modules_enabled = {
	"roster";      -- contact lists
	"groups";      -- shared roster groups from groups.txt: the UC server's groups (names, mutual presence subscription)
	"saslauth";    -- SASL PLAIN
	"legacyauth";  -- XEP-0078, used when the client switches SASL off
	"disco";       -- XEP-0030 service discovery
	"carbons";     -- XEP-0280 message carbons
	"pep";         -- XEP-0163 personal eventing (the remote-control pubsub node)
	"ping";        -- XEP-0199
	"mam";         -- XEP-0313 message archive
	"posix";       -- pid file, running in the background
}
modules_disabled = { "s2s" }
groups_file = "groups.txt" -- beside this file

VirtualHost "localhost"

-- Multi-user chat (XEP-0045); the client looks for rooms at chatrooms.<its XMPP domain>.
Component "chatrooms.localhost" "muc"
	modules_enabled = { "muc_mam" }
	restrict_room_creation = false
