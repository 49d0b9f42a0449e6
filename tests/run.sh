#!/usr/bin/env bash
# The README's test command: builds the solution, starts what the tests need (PostgreSQL with the
# application service's schema, an X display for Windows Forms) and runs every test project under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all PATH="$PATH:$HOME/.dotnet/tools"

# PostgreSQL on this machine, with the schema that ships with 006.
SCHEMA=SelriRix.ApplicationService.Processing/Database/schema.sql
if [ -f "$SCHEMA" ]; then
  PGVER=$(ls /usr/lib/postgresql | sort -n | tail -1)
  pg_lsclusters -h | grep -q "^$PGVER main" || pg_createcluster "$PGVER" main >/dev/null
  pg_ctlcluster "$PGVER" main start 2>/dev/null || true
  su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='selririx'\"" | grep -q 1 \
    || su postgres -c "psql -qc \"CREATE ROLE selririx LOGIN PASSWORD 'selririx'\""
  su postgres -c "dropdb --if-exists selririx && createdb -O selririx selririx"
  PGPASSWORD=selririx psql -q -h 127.0.0.1 -U selririx -d selririx -v ON_ERROR_STOP=1 -f "$SCHEMA" >/dev/null
fi

dotnet build SelriRix.sln -v q -nologo
# One test project at a time: several share the database and the machine has two cores.
status=0
: > /tmp/selririx-test.log
for project in $(dotnet sln SelriRix.sln list | grep '^tests/.*\.csproj$'); do
  xvfb-run -a dotnet test "$project" --no-build -nologo 2>&1 | tee -a /tmp/selririx-test.log || status=1
done
grep -q "Test Run Aborted" /tmp/selririx-test.log && status=1
grep -E "^(Passed|Failed)!" /tmp/selririx-test.log | awk '{for(i=1;i<=NF;i++){if($i=="Failed:")f+=$(i+1)+0;if($i=="Passed:")p+=$(i+1)+0}} END{printf "%d passed, %d failed\n", p, f}'
exit $status
