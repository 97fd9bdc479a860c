#!/usr/bin/env bash
# Installs what is missing (Debian's mono-devel, openssh-server, python3-pyftpdlib), builds the whole solution,
# starts the local HTTP, FTP and SFTP servers on 127.0.0.1, runs the tests through Mono and stops the servers.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
command -v mono >/dev/null || missing+=(mono-devel)
[ -x /usr/sbin/sshd ] || missing+=(openssh-server)
/usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null || missing+=(python3-pyftpdlib)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

dotnet build HotListPermitFileUpdater.slnx

export HLP_SERVERS_DIR=${HLP_SERVERS_DIR:-/tmp/hlp-servers}
trap 'scripts/servers.sh stop' EXIT
scripts/servers.sh start
source "$HLP_SERVERS_DIR/env"

log=$(mktemp)
status=0
dotnet test tests/HotListPermitFileUpdater.Tests --no-build 2>&1 | tee "$log" || status=$?
summary=$(grep -E '(Passed|Failed)! +- Failed: ' "$log" | tail -n 1)
failed=$(sed -E 's/.*Failed: +([0-9]+).*/\1/' <<<"$summary")
passed=$(sed -E 's/.*Passed: +([0-9]+).*/\1/' <<<"$summary")
echo "${passed:-0} passed, ${failed:-0} failed"
exit $status
