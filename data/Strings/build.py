#!/usr/bin/env python3
"""Writes Resources/Strings/stringtables.bytes (the game's StringTableList, protobuf) from the tables in this folder.

Each table is a file NAME.txt: lines `@attribute=value` (e.g. `@language=de`: the table applies only while that
variable has that value), then `key=value` lines (`\\n` in a value is a line break). Tables are applied in file-name
order; a later table overrides an earlier one's keys. Run: python3 data/Strings/build.py
"""
import glob, os

def varint(n):
    out = bytearray()
    while True:
        b = n & 0x7F
        n >>= 7
        if n:
            out.append(b | 0x80)
        else:
            out.append(b)
            return bytes(out)

def field(number, payload):
    return varint((number << 3) | 2) + varint(len(payload)) + payload

def text(number, value):
    return field(number, value.encode("utf-8"))

here = os.path.dirname(os.path.abspath(__file__))
tables = b""
for path in sorted(glob.glob(os.path.join(here, "*.txt"))):
    attributes = b""
    values = b""
    for line in open(path, encoding="utf-8").read().splitlines():
        if not line.strip() or line.startswith("#"):
            continue
        key, _, value = line.partition("=")
        if key.startswith("@"):
            attributes += field(1, text(1, key[1:]) + text(2, value))
        else:
            values += field(2, text(1, key) + text(2, value.replace("\\n", "\n")))
    tables += field(1, field(1, attributes) + values)
target = os.path.join(here, "..", "Resources", "Strings", "stringtables.bytes")
os.makedirs(os.path.dirname(target), exist_ok=True)
open(target, "wb").write(tables)
print("wrote", os.path.normpath(target), len(tables), "bytes")
