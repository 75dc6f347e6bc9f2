#!/usr/bin/env bash
# Builds the stand-in for the AlmevioNative device link (see almevio_native.c) into OUT.
# Usage: build.sh OUT   -> OUT/libAlmevioNative.so
set -euo pipefail
OUT="${1:?usage: build.sh OUTDIR}"
cd "$(dirname "$0")"
mkdir -p "$OUT"
gcc -shared -fPIC -O2 -o "$OUT/libAlmevioNative.so" almevio_native.c -lpthread
