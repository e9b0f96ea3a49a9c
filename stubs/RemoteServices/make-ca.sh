#!/bin/sh
# Makes the local CA and the remote services stand-in's server certificate, once per user
# (~/.local/share/remote-services-stand-in, shared by every checkout on the machine), and makes
# Mono trust the CA (cert-sync --user: the CA goes into this user's Mono store).
# Usage: stubs/RemoteServices/make-ca.sh [--force]
set -e
CERTS="${HOME}/.local/share/remote-services-stand-in"
mkdir -p "$CERTS"
cd "$CERTS"
# The hosts the processors and the licence controls name.
HOSTS="demo.myvirtualmerchant.com www.myvirtualmerchant.com sandbox.usaepay.com www.usaepay.com
www.isecuregateway.com gateway.isecure.net realtimestaging.psigate.com realtime.psigate.com
api.sandbox.braintreegateway.com api.braintreegateway.com api.playground.klarna.com api.klarna.com
gateway.cardstream.com gateway.example nz.ewaygateway.com api.mollie.com esqa.moneris.com www3.moneris.com
secure.networkmerchants.com sec.paymentexpress.com www.paymentexpress.com uat.paymentexpress.com
api-3t.sandbox.paypal.com api-3t.paypal.com api.sandbox.paypal.com api.paypal.com
pilot-payflowpro.paypal.com payflowpro.paypal.com www.paystation.co.nz testsecure.peachpayments.com
api.ppe.sagepm.uk api.totalprocessing.com cert.merchante-solutions.com api.merchante-solutions.com
secure.peachpayments.com www.ipayafrica.com www.mollie.com hosted-gateway.example www.sandbox.paypal.com www.paypal.com
production.shippingapis.com testing.shippingapis.com api.tforcefreight.com api.abfs.com.au
api.staging.pargo.co.za api.live.pargo.co.za devwebservices.purolator.com webservices.purolator.com
www.southeasternfreight.net api.taxjar.com webservice.zip2tax.com download.finance.yahoo.com
api.siftscience.com www.google.com api.openai.com
licensing.example activation.example localhost"
# The server certificate is made again when the host list differs from the one it was made for
# (hosts.txt beside it); the CA is kept unless --force.
if [ -f server.pfx ] && [ "$1" != "--force" ] && [ "$(cat hosts.txt 2>/dev/null)" = "$HOSTS" ]; then
  cert-sync --quiet --user ca.crt
  exit 0
fi
SAN=""
for h in $HOSTS; do SAN="${SAN:+$SAN,}DNS:$h"; done
SAN="$SAN,IP:127.0.0.1"
if [ ! -f ca.key ] || [ ! -f ca.crt ] || [ "$1" = "--force" ]; then
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Remote Services Stand-in CA $(date +%s)" \
  -keyout ca.key -out ca.crt -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
fi
openssl req -newkey rsa:2048 -nodes -subj "/CN=remote-services.stand-in" -keyout server.key -out server.csr 2>/dev/null
printf "subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n" "$SAN" > server.ext
openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 -sha256 -extfile server.ext -out server.crt 2>/dev/null
openssl pkcs12 -export -inkey server.key -in server.crt -certfile ca.crt -out server.pfx -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
printf "%s" "$HOSTS" > hosts.txt
cert-sync --quiet --user ca.crt
echo "CA: $(pwd)/ca.crt (trusted by Mono for $(id -un)); server certificate: $(pwd)/server.pfx"
