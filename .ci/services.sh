#!/usr/bin/env bash
# Starts, on loopback, every server the tests use (Debian's packages; .ci/run installs them):
#   MariaDB primary 127.0.0.1:3306 and replica 127.0.0.2:3306 (user allevik / allevik, database allevik),
#   Redis 127.0.0.1:6379, vsftpd FTP 127.0.0.1:2121 and FTPS 127.0.0.1:2990 (user ftpuser / ftppwd, root $D/ftp, $D/ftps),
#   sshd/SFTP 127.0.0.1:2222 (user sftpuser, password sftppwd, or key $D/sftp_key),
#   SMTP sink 127.0.0.1:2525 (aiosmtpd, mail kept in the maildir $D/mail).
# Running it again leaves running servers as they are.
set -euo pipefail
D=/tmp/allevik
mkdir -p "$D"
up() { (exec 3<>"/dev/tcp/$1/$2") 2>/dev/null; }
wait_port() { for _ in $(seq 1 60); do up "$1" "$2" && return 0; sleep 0.5; done; echo "no server on $1:$2" >&2; return 1; }

# MariaDB: one primary and one replica (the replica holds its own rows; the tests fill both)
for n in 1 2; do
  ip=127.0.0.$n; dir=$D/db$n
  if ! up $ip 3306; then
    if [ ! -d "$dir/mysql" ]; then
      mkdir -p "$dir"; chown -R mysql:mysql "$dir"
      mariadb-install-db --user=mysql --datadir="$dir" --auth-root-authentication-method=normal >/dev/null
    fi
    mariadbd --user=mysql --datadir="$dir" --bind-address=$ip --port=3306 --socket="$dir/mysqld.sock" \
      --pid-file="$dir/mysqld.pid" --log-error="$dir/mysqld.err" --skip-name-resolve --lower-case-table-names=1 \
      --log-bin-trust-function-creators=1 --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci >/dev/null 2>&1 &
    wait_port $ip 3306
    mariadb --socket="$dir/mysqld.sock" -uroot <<SQL
CREATE DATABASE IF NOT EXISTS allevik;
CREATE USER IF NOT EXISTS 'allevik'@'%' IDENTIFIED BY 'allevik';
GRANT ALL PRIVILEGES ON *.* TO 'allevik'@'%' WITH GRANT OPTION;
FLUSH PRIVILEGES;
SQL
  fi
done
# what the example host reads at start: the log tables (src/Log) and the table its SQL-dependency cache watches
mariadb -h127.0.0.1 -uallevik -pallevik allevik < "$(dirname "$0")/../src/Log/LogTables.mysql.sql"
mariadb -h127.0.0.1 -uallevik -pallevik allevik -e "CREATE TABLE IF NOT EXISTS CACHE_DEP (ID INT PRIMARY KEY, NAME VARCHAR(50))"

# Redis
up 127.0.0.1 6379 || { redis-server --bind 127.0.0.1 --port 6379 --save '' --appendonly no --daemonize yes --logfile "$D/redis.log"; wait_port 127.0.0.1 6379; }

# FTP and FTPS (vsftpd): user ftpuser, password ftppwd, its root $D/ftp (FTP) or $D/ftps (FTPS)
id ftpuser >/dev/null 2>&1 || useradd -m -s /bin/bash ftpuser
echo 'ftpuser:ftppwd' | chpasswd
mkdir -p "$D/ftp" "$D/ftps" /var/run/vsftpd/empty; chown ftpuser "$D/ftp" "$D/ftps"
if [ ! -f "$D/ftps.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
    -keyout "$D/ftps.key" -out "$D/ftps.pem" 2>/dev/null
  cp "$D/ftps.pem" /usr/local/share/ca-certificates/allevik-ftps.crt && update-ca-certificates >/dev/null 2>&1 || true
fi
ftpconf() { cat <<CONF
listen=YES
listen_address=127.0.0.1
listen_port=$1
anonymous_enable=NO
local_enable=YES
local_root=$2
chroot_local_user=NO
write_enable=YES
local_umask=022
pam_service_name=vsftpd
pasv_enable=YES
pasv_min_port=$3
pasv_max_port=$4
pasv_address=127.0.0.1
seccomp_sandbox=NO
connect_from_port_20=NO
utf8_filesystem=YES
background=YES
CONF
}
if ! up 127.0.0.1 2121; then ftpconf 2121 "$D/ftp" 40000 40100 > "$D/vsftpd.conf"; vsftpd "$D/vsftpd.conf"; wait_port 127.0.0.1 2121; fi
if ! up 127.0.0.1 2990; then
  { ftpconf 2990 "$D/ftps" 40200 40300; cat <<CONF
ssl_enable=YES
force_local_logins_ssl=YES
force_local_data_ssl=YES
rsa_cert_file=$D/ftps.pem
rsa_private_key_file=$D/ftps.key
require_ssl_reuse=NO
strict_ssl_read_eof=NO
CONF
  } > "$D/vsftpd-ssl.conf"; vsftpd "$D/vsftpd-ssl.conf"; wait_port 127.0.0.1 2990
fi

# SFTP (openssh-server): password and key login for sftpuser
id sftpuser >/dev/null 2>&1 || useradd -m -s /bin/bash sftpuser
echo 'sftpuser:sftppwd' | chpasswd
if ! up 127.0.0.1 2222; then
  mkdir -p /run/sshd
  [ -f "$D/ssh_host_key" ] || ssh-keygen -q -t rsa -b 2048 -N '' -f "$D/ssh_host_key"
  [ -f "$D/sftp_key" ] || ssh-keygen -q -t rsa -b 2048 -m PEM -N '' -f "$D/sftp_key"
  cp "$D/sftp_key.pub" "$D/authorized_keys"; chmod 644 "$D/authorized_keys"; chmod 600 "$D/sftp_key"
  cat > "$D/sshd_config" <<CONF
Port 2222
ListenAddress 127.0.0.1
HostKey $D/ssh_host_key
AuthorizedKeysFile $D/authorized_keys
PasswordAuthentication yes
PubkeyAuthentication yes
PermitRootLogin prohibit-password
StrictModes no
UsePAM no
PidFile $D/sshd.pid
Subsystem sftp internal-sftp
CONF
  /usr/sbin/sshd -f "$D/sshd_config"; wait_port 127.0.0.1 2222
fi

# SMTP sink: every mail is kept in the maildir $D/mail
if ! up 127.0.0.1 2525; then
  mkdir -p "$D/mail/cur" "$D/mail/new" "$D/mail/tmp"
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$D/mail" > "$D/smtp.log" 2>&1 &
  wait_port 127.0.0.1 2525
fi
echo "servers up under $D"
