#!/usr/bin/env bash
# Installs and starts what the email agent needs: Mono, PostgreSQL with the faster database (db/), and the mail
# server keeping each message in /tmp/emailagent-mail/new. Running it again keeps what is there.
set -e
cd "$(dirname "$0")"
maildir=/tmp/emailagent-mail
apt-get update -q
DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-devel mono-4.0-service postgresql python3-aiosmtpd
service postgresql start
until pg_isready -q -h 127.0.0.1; do sleep 1; done
if [ -z "$(runuser -u postgres -- psql -tAc "select 1 from pg_database where datname = 'faster'")" ]; then
    runuser -u postgres -- psql -qc "create role emailagent login password 'emailagent'" 2>/dev/null || true
    runuser -u postgres -- createdb -O emailagent faster
    PGPASSWORD=emailagent psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U emailagent -d faster -f db/schema.sql -f db/data.sql
fi
mkdir -p $maildir/tmp $maildir/new $maildir/cur
if ! pgrep -f "aiosmtpd .*127.0.0.1:2525" >/dev/null; then
    setsid aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox $maildir >/tmp/aiosmtpd.log 2>&1 </dev/null &
fi
until (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; do sleep 1; done
