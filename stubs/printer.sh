#!/usr/bin/env bash
# Printer stand-in. A printer is a device and is not rebuilt here: this script installs Debian's
# CUPS with its PDF queue (printer-driver-cups-pdf), starts cupsd, and adds the queue "PDF" as the
# default printer, so that each print lands as a PDF file in the user's PDF folder (~/PDF).
# Run it as root: bash stubs/printer.sh
set -eu
if ! command -v cupsd >/dev/null || [ ! -e /usr/lib/cups/backend/cups-pdf ]; then
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq cups printer-driver-cups-pdf
fi
for i in $(seq 30); do
  lpstat -r 2>/dev/null | grep -q "is running" && break
  pgrep -x cupsd >/dev/null || cupsd
  sleep 1
done
lpadmin -p PDF -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd -E
lpadmin -d PDF
lpstat -p -d
