#!/bin/sh
# Builds the printer stand-ins (see printer.h) into stubs/printers/bin/lib<name>.so; the DanfeNFCe
# project copies them next to its assembly and to those of the projects that reference it.
set -e
cd "$(dirname "$0")"
mkdir -p bin
for lib in DarumaFrameWork InterfaceEpsonNF SI300; do
  gcc -shared -fPIC -O2 -o bin/lib$lib.so $lib.c
done
for lib in MP2032 MP2064; do
  gcc -shared -fPIC -O2 -DLIB="\"$lib\"" -o bin/lib$lib.so Bematech.c
done
