#!/usr/bin/env python3
"""Stand-in for the browser's side of native messaging (not part of the program).

Starts the program under mono, writes each JSON argument as one message (a 4-byte
little-endian length, then the UTF-8 bytes), reads and prints each reply the same way,
and closes stdin after the last one so that the program ends.

Usage: python3 stubs/browser.py [--exe PATH] JSON [JSON ...]
"""
import os, struct, subprocess, sys

args = sys.argv[1:]
exe = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "bin", "Release", "net48", "NativeDsqSignatureApp.exe")
if args[:1] == ["--exe"]:
    exe, args = args[1], args[2:]

program = subprocess.Popen(["mono", exe], stdin=subprocess.PIPE, stdout=subprocess.PIPE)
try:
    for message in args:
        data = message.encode("utf-8")
        program.stdin.write(struct.pack("<I", len(data)) + data)
        program.stdin.flush()
        header = program.stdout.read(4)
        if len(header) < 4:
            break
        print(program.stdout.read(struct.unpack("<I", header)[0]).decode("utf-8"))
    program.stdin.close()
except BrokenPipeError:
    pass
print("(the program ended with code %d)" % program.wait())
