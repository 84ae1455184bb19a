#!/usr/bin/python3
"""Stand-in SMTP server (Debian's python3-aiosmtpd) for SendMail's tests and example.

Plain and STARTTLS on one port, SSL on connect on another, both on loopback. AUTH PLAIN/LOGIN is
checked against the one user and password given; mail without AUTH is accepted too. Every message
is saved as a .eml file in the folder given. Started by stubs/start.sh.
"""
import argparse
import asyncio
import pathlib
import ssl
import time

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword

parser = argparse.ArgumentParser()
for name in ('--host', '--port', '--ssl-port', '--cert', '--key', '--user', '--password', '--maildir'):
    parser.add_argument(name, required=True)
args = parser.parse_args()
maildir = pathlib.Path(args.maildir)
maildir.mkdir(parents=True, exist_ok=True)


class SaveHandler:
    async def handle_DATA(self, server, session, envelope):
        (maildir / f'{time.time_ns()}.eml').write_bytes(envelope.original_content)
        return '250 Message accepted'


def authenticate(server, session, envelope, mechanism, auth_data):
    ok = (isinstance(auth_data, LoginPassword)
          and auth_data.login.decode() == args.user and auth_data.password.decode() == args.password)
    return AuthResult(success=ok, handled=False)


context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.load_cert_chain(args.cert, args.key)
options = dict(authenticator=authenticate, auth_require_tls=False)
plain = Controller(SaveHandler(), hostname=args.host, port=int(args.port), tls_context=context, **options)
secure = Controller(SaveHandler(), hostname=args.host, port=int(args.ssl_port), ssl_context=context,
                    server_hostname='localhost', **options)
plain.start()
secure.start()
print(f'SMTP on {args.host}:{args.port} (STARTTLS) and :{args.ssl_port} (SSL), mail to {maildir}', flush=True)
asyncio.run(asyncio.Event().wait())
