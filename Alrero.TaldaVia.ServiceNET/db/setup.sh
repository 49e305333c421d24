#!/bin/bash
# Installs MariaDB where missing, starts it, and creates the service's database, its user and
# its tables (the names and password that App.config's connectionProfileUser gives).
set -e
cd "$(dirname "$0")"
if [ ! -x /usr/sbin/mariadbd ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
service mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS alrero;
  CREATE USER IF NOT EXISTS 'alrero'@'localhost' IDENTIFIED BY 'alrero';
  GRANT ALL ON alrero.* TO 'alrero'@'localhost';"
mariadb alrero < schema.sql
