#!/bin/sh
# Stand-in for the PDF reader the 006 libraries start to print (Acrobat Reader, or the program
# given as PathAcrobat): it prints nothing and appends the arguments it was given (the PDF file and
# the printer) as one line to $PRINTTO_LOG, default /tmp/printto.txt, each in brackets.
printf "%s\n" "$(printf "[%s]" "$@")" >> "${PRINTTO_LOG:-/tmp/printto.txt}"
