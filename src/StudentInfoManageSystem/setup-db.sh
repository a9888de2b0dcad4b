#!/usr/bin/env bash
# Brings up the MariaDB server that SQLServes connects to: www.db-server.example, port 3306,
# database dbsample03, user root with the password in its connection string. Run as root.
# Running it again changes nothing.
set -e
if ! command -v mariadbd >/dev/null 2>&1 && [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start
fi
for i in $(seq 30); do
    mariadb-admin ping >/dev/null 2>&1 && break
    sleep 1
done
mariadb <<'SQL'
ALTER USER 'root'@'localhost' IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('YOUR_PASSWORD');
CREATE DATABASE IF NOT EXISTS dbsample03;
SQL
# The setting that points the code's host name at this machine.
grep -qxF '127.0.0.1 www.db-server.example' /etc/hosts || echo '127.0.0.1 www.db-server.example' >> /etc/hosts
