#!/usr/bin/env python3
# Заменитель сервера меток времени (TSP) для подписей программы: RFC 3161 поверх HTTP
# на этой машине (127.0.0.1). Работу делает `openssl ts -reply`.
#
# Запуск (из любого каталога):  python3 stubs/tsa/tsa.py 3180
# В настройках программы: отметить «TSP», адрес http://127.0.0.1:3180/
#
# При первом запуске создаёт в своей папке самоподписанный сертификат штампа
# времени (tsa.crt, ключ tsa.key), конфигурацию openssl (tsa.cnf) и файл серийных
# номеров (tsaserial); они перечислены в .gitignore.

import os
import subprocess
import sys
import tempfile
from http.server import BaseHTTPRequestHandler, HTTPServer

DIR = os.path.dirname(os.path.abspath(__file__))
KEY, CERT, CONF, SERIAL = "tsa.key", "tsa.crt", "tsa.cnf", "tsaserial"

# Конфигурация openssl: раздел req — для создания сертификата, раздел tsa — для ts -reply.
# Пути относительные: openssl запускается в папке скрипта.
CONFIG = """\
[ req ]
distinguished_name = req_dn
x509_extensions = v3_tsa
prompt = no

[ req_dn ]
CN = Security test TSA

[ v3_tsa ]
subjectKeyIdentifier = hash
basicConstraints = critical, CA:false
keyUsage = critical, digitalSignature, nonRepudiation
extendedKeyUsage = critical, timeStamping

[ tsa ]
default_tsa = tsa_config

[ tsa_config ]
serial = ./{serial}
crypto_device = builtin
signer_digest = sha256
default_policy = 1.2.3.4.1
digests = sha1, sha256, sha384, sha512
accuracy = secs:1, millisecs:500, microsecs:100
clock_precision_digits = 0
ordering = no
tsa_name = yes
ess_cert_id_chain = no
ess_cert_id_alg = sha256
""".format(serial=SERIAL)


def prepare():
    """Создаёт недостающие конфигурацию, серийный файл, ключ и сертификат."""
    if not os.path.exists(os.path.join(DIR, CONF)):
        with open(os.path.join(DIR, CONF), "w") as f:
            f.write(CONFIG)
    if not os.path.exists(os.path.join(DIR, SERIAL)):
        with open(os.path.join(DIR, SERIAL), "w") as f:
            f.write("00\n")  # openssl увеличивает перед выдачей: первая метка получит номер 1
    if not (os.path.exists(os.path.join(DIR, KEY)) and os.path.exists(os.path.join(DIR, CERT))):
        subprocess.run(["openssl", "req", "-x509", "-new", "-newkey", "rsa:2048", "-nodes",
                        "-days", "3650", "-config", CONF, "-keyout", KEY, "-out", CERT],
                       cwd=DIR, check=True)


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        ctype = self.headers.get("Content-Type", "").split(";")[0].strip().lower()
        if ctype != "application/timestamp-query":
            self.send_error(415, "expected application/timestamp-query")
            return
        length = int(self.headers.get("Content-Length") or 0)
        if length <= 0:
            self.send_error(400, "empty query")
            return
        query = self.rfile.read(length)

        fd, qpath = tempfile.mkstemp(suffix=".tsq")
        try:
            with os.fdopen(fd, "wb") as f:
                f.write(query)
            res = subprocess.run(
                ["openssl", "ts", "-reply", "-config", CONF, "-queryfile", qpath,
                 "-signer", CERT, "-inkey", KEY],
                cwd=DIR, capture_output=True)
        finally:
            os.unlink(qpath)

        if res.returncode != 0 or not res.stdout:
            sys.stderr.write(res.stderr.decode(errors="replace"))
            self.send_error(400, "openssl ts -reply failed")
            return
        self.send_response(200)
        self.send_header("Content-Type", "application/timestamp-reply")
        self.send_header("Content-Length", str(len(res.stdout)))
        self.end_headers()
        self.wfile.write(res.stdout)


def main():
    if len(sys.argv) != 2:
        sys.exit("использование: python3 tsa.py ПОРТ")
    port = int(sys.argv[1])
    prepare()
    # Однопоточный сервер: запросы идут по одному, файл серийных номеров не портится.
    server = HTTPServer(("127.0.0.1", port), Handler)
    print("TSA слушает http://127.0.0.1:%d/" % port, flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
