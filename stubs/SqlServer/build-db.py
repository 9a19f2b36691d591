"""Builds the SQL Server stand-in's SQLite database from the launcher's schema and the sample rows.
Usage: build-db.py DATABASE_FILE SQL_FILE...  (batches split on GO lines, as SQL Server tools do)"""
import os, re, sqlite3, sys

target = sys.argv[1]
os.makedirs(os.path.dirname(os.path.abspath(target)), exist_ok=True)
if os.path.exists(target):
    os.remove(target)
db = sqlite3.connect(target)
for path in sys.argv[2:]:
    with open(path) as f:
        for batch in re.split(r"^\s*GO\s*$", f.read(), flags=re.M | re.I):
            if batch.strip():
                db.executescript(batch)
db.commit()
db.close()
