-- Config of Debian's prosody (the real XMPP server, not a stand-in) for the program's chat on
-- this machine: c2s on 127.0.0.1:5222, plain authentication without TLS, the domain that the
-- IM API stand-in's /config gives as xMPPHost, and its conference component for the rooms.
-- Steps in README ("The chat server").
data_path = "/var/lib/prosody"
certificates = "/etc/prosody/certs"
pidfile = "/tmp/draledex-prosody.pid"
log = { info = "*console" }
interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
s2s_ports = { }
modules_enabled = { "roster"; "saslauth"; "disco"; "ping" }
authentication = "internal_plain"
allow_unencrypted_plain_auth = true
c2s_require_encryption = false

VirtualHost "localhost"

Component "conference.localhost" "muc"
