#!/bin/bash
# Starts velroVik on 127.0.0.1: the WeChat sign-in stand-in (port 8093, named in src/Web.config) and the
# repaired xsp4 serving src/ (port $PORT, 8080 unless set). Build first (see README.md). Ctrl-C stops both.
cd "$(dirname "$0")"
mono stubs/WeChatSignIn/bin/WeChatSignIn.exe 8093 &
trap 'kill $! 2>/dev/null' EXIT
stubs/xsp4/xsp4 --root "$PWD/src" --applications /:"$PWD/src" --port "${PORT:-8080}" --address 127.0.0.1 --nonstop
