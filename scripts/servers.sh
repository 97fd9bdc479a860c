#!/usr/bin/env bash
# Starts or stops the local servers that hold the lists: HTTP (python3 -m http.server), FTP (pyftpdlib)
# and SFTP (sshd with internal-sftp), all on 127.0.0.1. They serve $HLP_SERVERS_DIR/files.
# "start" writes $HLP_SERVERS_DIR/env with the addresses and credentials; "stop" ends them by pid.
set -euo pipefail
root=${HLP_SERVERS_DIR:-/tmp/hlp-servers}
sftp_user=hlpsftp sftp_password=hlpsftp-pass ftp_user=hlpftp ftp_password=hlpftp-pass

stop() {
    for pidfile in "$root"/*.pid; do
        [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
        rm -f "$pidfile"
    done
}

start() {
    stop
    mkdir -p "$root/files"
    chmod 755 "$root" "$root/files"
    /usr/bin/python3 -m http.server 18080 --bind 127.0.0.1 --directory "$root/files" >"$root/http.log" 2>&1 &
    echo $! >"$root/http.pid"
    /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 18021 -d "$root/files" -u "$ftp_user" -P "$ftp_password" >"$root/ftp.log" 2>&1 &
    echo $! >"$root/ftp.pid"

    id "$sftp_user" >/dev/null 2>&1 || useradd -M -d "$root/files" -s /usr/sbin/nologin "$sftp_user"
    echo "$sftp_user:$sftp_password" | chpasswd
    rm -f "$root/ssh_host_key" "$root/ssh_host_key.pub" "$root/id_sftp" "$root/id_sftp.pub"
    ssh-keygen -q -t ed25519 -N '' -f "$root/ssh_host_key"
    ssh-keygen -q -t rsa -b 2048 -m PEM -N '' -f "$root/id_sftp"
    cp "$root/id_sftp.pub" "$root/authorized_keys"
    chmod 644 "$root/authorized_keys"
    cat >"$root/sshd_config" <<CONF
Port 18022
ListenAddress 127.0.0.1
HostKey $root/ssh_host_key
PidFile $root/sshd.pid
AuthorizedKeysFile $root/authorized_keys
StrictModes no
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication yes
AllowUsers $sftp_user
Subsystem sftp internal-sftp
ForceCommand internal-sftp
CONF
    mkdir -p /run/sshd
    /usr/sbin/sshd -f "$root/sshd_config" -E "$root/sshd.log"

    cat >"$root/env" <<ENV
export HLP_FILES_DIR=$root/files
export HLP_HTTP_URL=http://127.0.0.1:18080
export HLP_FTP_URL=ftp://127.0.0.1:18021 HLP_FTP_USER=$ftp_user HLP_FTP_PASSWORD=$ftp_password
export HLP_SFTP_HOST=sftp://127.0.0.1:18022 HLP_SFTP_USER=$sftp_user HLP_SFTP_PASSWORD=$sftp_password HLP_SFTP_KEY=$root/id_sftp
ENV
    for port in 18080 18021 18022; do
        for _ in $(seq 50); do
            (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
            sleep 0.2
        done
    done
    echo "Servers started; their settings are in $root/env"
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    *) echo "Usage: $0 start|stop" >&2; exit 2 ;;
esac
