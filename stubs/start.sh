#!/usr/bin/env bash
# Starts the stand-ins that the tests and the example use, all on 127.0.0.1, their files in /tmp/printadmin:
# the SQLite database (made from the schema), a self-signed localhost certificate trusted by the system,
# the SMTP server mail/smtpd.py (2525 plain/STARTTLS, 2465 SSL; mail saved in /tmp/printadmin/mail)
# and the POP3 server of mail/dovecot.conf (2110, 2995). User "printadmin", password "secret".
# Needs Debian's sqlite3, openssl, ca-certificates, python3-aiosmtpd and dovecot-pop3d, and root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run=/tmp/printadmin
mkdir -p "$run/mail" "$run/pop"
chmod 777 "$run/pop"
sqlite3 "$run/PrintAdmin.db" < "$here/../src/Mivolix.PrintAdmin/src/SendMail/SMTPConnectionSetting.sql"

openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=localhost -addext subjectAltName=DNS:localhost,IP:127.0.0.1 \
    -keyout "$run/localhost.key" -out "$run/localhost.crt" 2>/dev/null
cp "$run/localhost.crt" /usr/local/share/ca-certificates/printadmin-localhost.crt
update-ca-certificates >/dev/null 2>&1

echo "printadmin:{PLAIN}secret" > "$run/pop.passwd"
dovecot -c "$here/mail/dovecot.conf" stop 2>/dev/null || true
pkill -f "mail/smtpd.py" || true
sleep 1
dovecot -c "$here/mail/dovecot.conf"
nohup /usr/bin/python3 "$here/mail/smtpd.py" --host 127.0.0.1 --port 2525 --ssl-port 2465 \
    --cert "$run/localhost.crt" --key "$run/localhost.key" --user printadmin --password secret \
    --maildir "$run/mail" > "$run/smtpd.log" 2>&1 &
for port in 2525 2465 2110 2995; do
    for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
echo "stubs started: database $run/PrintAdmin.db, SMTP 2525/2465, POP3 2110/2995"
