#!/usr/bin/env bash
# Stand-in for SQL Server, which does not run here: starts MariaDB (Debian's mariadb-server) on
# 127.0.0.1 when it is not running, makes the database and the user that src/App.config's
# connection string names, and loads db/schema.sql. Re-running it is harmless; it reloads the schema.
set -euo pipefail
cd "$(dirname "$0")/.."
cs=$(grep -o 'connectionString="Data Source=[^"]*"' src/App.config)
field() { sed -E "s/.*[\";]$1=([^;\"]*).*/\1/" <<<"$cs"; }
db=$(field 'Initial Catalog'); user=$(field 'User ID'); password=$(field 'Password')

if ! mysqladmin ping --silent >/dev/null 2>&1; then
  [ -d /var/lib/mysql/mysql ] || mysql_install_db --user=mysql --datadir=/var/lib/mysql >/dev/null
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  nohup mariadbd --user=mysql --bind-address=127.0.0.1 >/tmp/mariadb.log 2>&1 &
  for _ in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
  mysqladmin ping --silent >/dev/null
fi

mysql <<SQL
CREATE DATABASE IF NOT EXISTS \`$db\`;
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$password';
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$password';
GRANT ALL ON \`$db\`.* TO '$user'@'127.0.0.1', '$user'@'localhost';
SQL
mysql "$db" < db/schema.sql
echo "MariaDB is serving database $db on 127.0.0.1"
