#!/usr/bin/env bash
# SQL Server stand-in's setup: makes the SQLite database file that SqlConnection opens from a T-SQL
# schema, with the identity and varbinary(max) columns in SQLite's forms.
# Usage: setup.sh SCHEMA.sql DATABASE_FILE
set -e
sed -E 's/bigint +IDENTITY *\([0-9, ]*\)( +PRIMARY KEY)?/INTEGER PRIMARY KEY AUTOINCREMENT/I; s/varbinary *\(max\)/BLOB/I; /^ *GO *$/Id' "$1" | sqlite3 "$2"
