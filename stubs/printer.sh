#!/usr/bin/env bash
# Stand-in for the TP3688 receipt printer (a device this machine lacks): a pty linked as COM1 in
# the current folder, where the app's SerialPort("COM1") opens it; all that is printed is appended
# to printer.out there, printer commands and Big5 text (iconv -f BIG5 -t UTF-8 reads it).
exec socat -u pty,link=COM1,raw,echo=0 OPEN:printer.out,creat,append
