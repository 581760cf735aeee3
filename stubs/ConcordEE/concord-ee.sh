#!/bin/sh
# Stand-in for the Concord EE desktop application, which PDFPrinterBridge and PDFSignalWatcher start:
# records each start's arguments, each one in brackets, as one line of concord-ee.log beside this script.
for arg in "$@"; do printf '[%s]' "$arg"; done >> "$(dirname "$0")/concord-ee.log"
echo >> "$(dirname "$0")/concord-ee.log"
