#!/usr/bin/env bash
# README's test command: builds the program, starts it with everything it needs (run.sh) on a fresh
# database, runs the HTTP tests against it and stops what it started. Non-zero on any failure.
set -euo pipefail
cd "$(dirname "$(readlink -f "$0")")"
dotnet build Core/src/Core.csproj -nologo -v q
trap './run.sh stop' EXIT
./run.sh --no-build
# The first request creates the database from the migrations, and the SuperAdmin, whose data is mailed:
# the mail log is emptied with it, so that the tests read this run's mails only.
mysql -uroot -e 'DROP DATABASE IF EXISTS lanrevan'
: >.run/smtp.log
dotnet test tests/Tests.csproj -nologo
