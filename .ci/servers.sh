#!/usr/bin/env bash
# Starts the local servers Security needs (PostgreSQL, RabbitMQ, Redis) on loopback, installing them when missing.
# Idempotent: what already runs is left alone. Used by CI, the tests and the README's start commands.
set -euo pipefail
here=$(cd "$(dirname "$0")/.." && pwd)

need=()
command -v pg_ctlcluster >/dev/null || need+=(postgresql)
command -v redis-server >/dev/null || need+=(redis-server)
command -v rabbitmq-server >/dev/null || need+=(rabbitmq-server)
[ -x /usr/sbin/vsftpd ] || need+=(vsftpd)
command -v smbd >/dev/null || need+=(samba)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq >/dev/null
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

# PostgreSQL 15: user postgres / password postgres, database mdss
ver=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$ver main" || pg_createcluster "$ver" main >/dev/null
pg_lsclusters -h | awk -v v="$ver" '$1==v && $2=="main" {print $4}' | grep -q online || pg_ctlcluster "$ver" main start
for i in $(seq 30); do pg_isready -h 127.0.0.1 -q && break; sleep 1; done
su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'postgres'\"" >/dev/null
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='mdss'\"" | grep -q 1 || su postgres -c "createdb mdss"

# Redis
mkdir -p "$here/.local"; redis-cli -h 127.0.0.1 ping >/dev/null 2>&1 || redis-server --bind 127.0.0.1 --daemonize yes --dir "$here/.local" >/dev/null

# RabbitMQ (guest/guest on loopback)
if ! rabbitmq-diagnostics -q ping >/dev/null 2>&1; then
  rabbitmq-server -detached >/dev/null 2>&1 || true
  for i in $(seq 60); do rabbitmq-diagnostics -q ping >/dev/null 2>&1 && break; sleep 2; done
fi
# The node answers before its rabbit app has booted: wait for the app (and start it if it was stopped).
for i in $(seq 60); do rabbitmq-diagnostics -q check_running >/dev/null 2>&1 && break; [ "$i" = 30 ] && rabbitmqctl -q start_app >/dev/null 2>&1; sleep 2; done
# Virtual hosts of the tests whose parts declare a shared queue or exchange differently (see README)
for vh in v015 v040 v055 v061 v030 v033 v035 v036 v051 v052 v053 v056 v021 v025 v060 v073 v074 v072 v054; do
  rabbitmqctl -q list_vhosts | grep -qx "$vh" || { rabbitmqctl -q add_vhost "$vh"; rabbitmqctl -q set_permissions -p "$vh" guest ".*" ".*" ".*"; }
done

# The AES pass-phrase and the SISL key (see README): a random value once per machine, kept in an ignored local file.
mkdir -p "$here/.local"
[ -s "$here/.local/aes-passphrase" ] || head -c 32 /dev/urandom | base64 > "$here/.local/aes-passphrase"
[ -s "$here/.local/sisl-key" ] || head -c 32 /dev/urandom | base64 > "$here/.local/sisl-key"
[ -s "$here/.local/jwt-secret" ] || head -c 48 /dev/urandom | base64 > "$here/.local/jwt-secret"
up() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }
wait_up() { for i in $(seq 30); do up "$1" && return; sleep 1; done; }
# A folder-backed stand-in started from another checkout (or from a removed earlier copy of this one, whose files
# are gone) serves other folders: stop it, so this tree's starts.
foreign() {
  if up "$1" && { ! pgrep -f "$here/.local/$2/" >/dev/null || [ ! -e "$here/.local/$3" ]; }; then
    pkill -f "/.local/$2/" || true
    for i in $(seq 50); do up "$1" || break; sleep 0.2; done
  fi
}

# S3, STS, KMS and Secrets Manager: moto_server on 127.0.0.1:5000 (flask_cors from Debian, alone on PYTHONPATH)
if ! up 5000; then
  python3 -c 'import flask_cors' 2>/dev/null || [ -d /usr/lib/python3/dist-packages/flask_cors ] || {
    apt-get update -qq >/dev/null; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq python3-flask-cors >/dev/null; }
  mkdir -p "$here/.local/pyextra"; ln -sfn /usr/lib/python3/dist-packages/flask_cors "$here/.local/pyextra/flask_cors"
  PYTHONPATH="$here/.local/pyextra" nohup moto_server -H 127.0.0.1 -p 5000 >"$here/.local/moto.log" 2>&1 &
  wait_up 5000
fi

# Azure Blob: azurite on https://127.0.0.1:10000, taking the bearer tokens of the Graph stand-in's token endpoint (--oauth basic;
# 003's AZURE_BLOB_ENDPOINT and AZURE_BLOB_AUTHORITY_HOST in env.sh); its self-signed certificate .local/azurite.crt goes into
# .local/ca-bundle.pem. One started otherwise (over plain http, or with another checkout's certificate) is replaced.
[ -s "$here/.local/azurite.crt" ] && [ -s "$here/.local/azurite.key" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 1825 -subj /CN=azurite \
  -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" -keyout "$here/.local/azurite.key" -out "$here/.local/azurite.crt" >/dev/null 2>&1
if up 10000 && ! pgrep -f -- "--cert $here/.local/azurite.crt" >/dev/null; then
  pkill -f "azurite-blob --blobHost 127.0.0.1 (--location|--blobPort 10000 )" || true
  for i in $(seq 50); do up 10000 || break; sleep 0.2; done
fi
if ! up 10000; then
  command -v azurite-blob >/dev/null || npm install -g azurite >/dev/null 2>&1
  nohup azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$here/.local/azurite" --skipApiVersionCheck --disableTelemetry \
    --cert "$here/.local/azurite.crt" --key "$here/.local/azurite.key" --oauth basic >"$here/.local/azurite.log" 2>&1 &
  wait_up 10000
fi

# SMB: a samba share "mdss" on 127.0.0.1:445 (user root, password mdss) over .local/smb/share
foreign 445 smb smb/smb.conf
if ! up 445; then
  smb="$here/.local/smb"; mkdir -p "$smb"/share "$smb"/private "$smb"/lock "$smb"/state "$smb"/cache "$smb"/run "$smb"/log
  cat > "$smb/smb.conf" <<CONF
[global]
  server role = standalone server
  interfaces = 127.0.0.1
  bind interfaces only = yes
  smb ports = 445
  disable netbios = yes
  server min protocol = SMB2
  private dir = $smb/private
  lock directory = $smb/lock
  state directory = $smb/state
  cache directory = $smb/cache
  pid directory = $smb/run
  ncalrpc dir = $smb/run/ncalrpc
  log file = $smb/log/smbd.log
  passdb backend = tdbsam:$smb/private/passdb.tdb
[mdss]
  path = $smb/share
  read only = no
CONF
  (echo mdss; echo mdss) | smbpasswd -c "$smb/smb.conf" -s -a root >/dev/null
  smbd -D -s "$smb/smb.conf"
  wait_up 445
fi

# MongoDB stand-in (stubs/MongoServer), in memory, on 127.0.0.1:27017; one started from another checkout holds secrets
# encrypted with that checkout's .local pass-phrase, so it is replaced too
foreign 27017 mongoserver mongoserver.log
if ! up 27017; then
  dotnet build -v q -nologo "$here/stubs/MongoServer/MongoServer.csproj" -o "$here/.local/mongoserver" >/dev/null
  nohup dotnet "$here/.local/mongoserver/MongoServer.dll" 27017 >"$here/.local/mongoserver.log" 2>&1 &
  wait_up 27017
fi

# Azure Files stand-in (stubs/AzureFilesServer; 033) on 127.0.0.1:8012: shares are the folders .local/azurefiles/<account>/<share>
foreign 8012 azurefilesserver azurefilesserver.log
if ! up 8012; then
  dotnet build -v q -nologo "$here/stubs/AzureFilesServer/AzureFilesServer.csproj" -o "$here/.local/azurefilesserver" >/dev/null
  nohup dotnet "$here/.local/azurefilesserver/AzureFilesServer.dll" 8012 "$here/.local/azurefiles" >"$here/.local/azurefilesserver.log" 2>&1 &
  wait_up 8012
fi

# Google Cloud Storage stand-in (stubs/GoogleCloudStorageServer; 035) on 127.0.0.1:8011: buckets are the folders .local/gcs/<bucket>;
# it writes the service-account key it trusts to .local/gcs-service-account.json
foreign 8011 gcsserver gcs-service-account.json
if ! up 8011; then
  dotnet build -v q -nologo "$here/stubs/GoogleCloudStorageServer/GoogleCloudStorageServer.csproj" -o "$here/.local/gcsserver" >/dev/null
  nohup dotnet "$here/.local/gcsserver/GoogleCloudStorageServer.dll" 8011 "$here/.local/gcs" >"$here/.local/gcsserver.log" 2>&1 &
  wait_up 8011
fi

# Microsoft Graph (OneDrive) stand-in (stubs/GraphServer; 036, 054) on https://127.0.0.1:8010: each folder .local/graph/<upn> is
# that user's drive; its self-signed certificate goes into .local/ca-bundle.pem with the system's CAs (SSL_CERT_FILE in env.sh)
foreign 8010 graphserver graph-server.crt
if ! up 8010; then
  dotnet build -v q -nologo "$here/stubs/GraphServer/GraphServer.csproj" -o "$here/.local/graphserver" >/dev/null
  nohup dotnet "$here/.local/graphserver/GraphServer.dll" 8010 "$here/.local/graph" "$here/.local" >"$here/.local/graphserver.log" 2>&1 &
  wait_up 8010
fi
# CM8/CM10 central-management stand-in (stubs/CentralManagement; 012) on http://127.0.0.1:8013, in memory
if ! up 8013; then
  dotnet build -v q -nologo "$here/stubs/CentralManagement/CentralManagement.csproj" -o "$here/.local/centralmanagement" >/dev/null
  nohup dotnet "$here/.local/centralmanagement/CentralManagement.dll" 8013 >"$here/.local/centralmanagement.log" 2>&1 &
  wait_up 8013
fi

cas="${SSL_CERT_FILE:-/etc/ssl/certs/ca-certificates.crt}"; [ "$cas" = "$here/.local/ca-bundle.pem" ] && cas=/etc/ssl/certs/ca-certificates.crt
cat "$cas" "$here/.local/graph-server.crt" "$here/.local/azurite.crt" > "$here/.local/ca-bundle.pem.tmp" 2>/dev/null && mv "$here/.local/ca-bundle.pem.tmp" "$here/.local/ca-bundle.pem" || true
echo "servers up"
