#!/usr/bin/env bash
# The test command: installs what is missing (Mono, slapd, ldap-utils, the mail receiver), starts PostgreSQL,
# an LDAP server and a mail receiver on 127.0.0.1, loads db/schema.sql into a new database and runs the tests.
set -eu
cd "$(dirname "$0")/.."
export DEBIAN_FRONTEND=noninteractive
if ! command -v mono >/dev/null || ! command -v slapd >/dev/null || ! command -v pg_ctlcluster >/dev/null || ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null; then
    apt-get update
    apt-get install -y mono-complete slapd ldap-utils python3-aiosmtpd postgresql
fi

pg_ctlcluster 15 main start 2>/dev/null || true
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
DROP DATABASE IF EXISTS privebex_test;
DROP ROLE IF EXISTS privebex;
CREATE ROLE privebex LOGIN PASSWORD 'privebex';
CREATE DATABASE privebex_test OWNER privebex;
SQL
PGPASSWORD=privebex psql -q -h 127.0.0.1 -U privebex -d privebex_test -v ON_ERROR_STOP=1 -f db/schema.sql

run=/tmp/privebex-test
pkill -f "slapd -f $run/" || true
pkill -f "aiosmtpd -n -l 127.0.0.1:2525" || true
sleep 1
rm -rf "$run" && mkdir -p "$run/ldap" "$run/mail/tmp" "$run/mail/new" "$run/mail/cur"
sed "s|@DIR@|$run/ldap|" tests/ldap/slapd.conf > "$run/slapd.conf"
slapadd -q -f "$run/slapd.conf" -l tests/ldap/data.ldif
slapd -f "$run/slapd.conf" -h ldap://127.0.0.1:3890/
nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$run/mail" > "$run/smtp.log" 2>&1 &
sleep 1

dotnet test tests
