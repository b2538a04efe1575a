#!/usr/bin/env bash
# Active Directory stand-in: Debian's slapd (packages slapd, ldap-utils) run as a plain process from its own
# folder, holding the Active Directory user attributes of ad.schema and the entries of seed.ldif.
#   slapd.sh <port> <folder>   sets up <folder> (config and data; seeded on first use), starts slapd on
#                              ldap://127.0.0.1:<port>/ and returns once it answers
#   slapd.sh stop <folder>     stops the slapd started on <folder>
# Base DN dc=example,dc=com; admin bind cn=admin,dc=example,dc=com with password secret.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
slapd=$(command -v slapd || echo /usr/sbin/slapd)
if [ "$1" = stop ]; then
  pid=$(cat "$2/slapd.pid" 2>/dev/null) || exit 0
  kill "$pid"
  while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
  exit 0
fi
port=$1
dir=$(mkdir -p "$2" && cd "$2" && pwd)
mkdir -p "$dir/data"
cat > "$dir/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $here/ad.schema
pidfile $dir/slapd.pid
argsfile $dir/slapd.args
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "dc=example,dc=com"
rootdn "cn=admin,dc=example,dc=com"
rootpw secret
directory $dir/data
CONF
if [ ! -e "$dir/data/data.mdb" ]; then
  "$slapd" -T add -f "$dir/slapd.conf" -l "$here/seed.ldif" -q
fi
"$slapd" -h "ldap://127.0.0.1:$port/" -f "$dir/slapd.conf"
for i in $(seq 100); do
  ldapsearch -x -H "ldap://127.0.0.1:$port/" -s base -b "" >/dev/null 2>&1 && exit 0
  sleep 0.1
done
echo "slapd did not answer on port $port" >&2
exit 1
