#!/usr/bin/env python3
"""Packs the config tables as ConfigManager reads them.

The rows of a table are the JSON arrays in every <part>/<Namespace.c_Type>.json under this folder,
joined in the order of the parts' names (a row repeated with the same content is kept once; two
different rows with one key are an error). Each table becomes
../Resources/Config/<Namespace.c_Type>.bytes: gzip of the UTF-16LE JSON text, and
../Resources/Config/ConfigPath.json, the index, lists them all.
Run it after editing a table: python3 Assets/ConfigSource/pack.py
"""
import collections, glob, gzip, json, os, sys

here = os.path.dirname(os.path.abspath(__file__))
out = os.path.join(here, "..", "Resources", "Config")
tables = collections.OrderedDict()
for src in sorted(glob.glob(os.path.join(here, "*", "*.json"))):
    name = os.path.splitext(os.path.basename(src))[0]
    rows = tables.setdefault(name, collections.OrderedDict())
    with open(src, encoding="utf-8") as f:
        for row in json.load(f):
            key = str(row.get("key", row.get("id", len(rows))))
            if key in rows and rows[key] != row:
                sys.exit("%s: two different rows with key %s" % (name, key))
            rows[key] = row
os.makedirs(out, exist_ok=True)
for old in glob.glob(os.path.join(out, "*.bytes")):
    os.remove(old)
for name, rows in sorted(tables.items()):
    text = json.dumps(list(rows.values()), ensure_ascii=False)
    with open(os.path.join(out, name + ".bytes"), "wb") as f:
        f.write(gzip.compress(text.encode("utf-16-le"), mtime=0))
with open(os.path.join(out, "ConfigPath.json"), "w", encoding="utf-8") as f:
    json.dump({"path": ["Config/" + n for n in sorted(tables)]}, f, ensure_ascii=False, indent=1)
    f.write("\n")
