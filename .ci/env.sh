# Environment for running Security's programs and tests against the local servers: `source .ci/env.sh`.
_root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
export POSTGRESQL_URL="${POSTGRESQL_URL:-Host=127.0.0.1;Port=5432;Database=mdss;Username=postgres;Password=postgres}"
export RABBITMQ_HOST="${RABBITMQ_HOST:-127.0.0.1}"
export RABBITMQ_URI="${RABBITMQ_URI:-amqp://guest:guest@127.0.0.1:5672/}"
export REDIS_HOST="${REDIS_HOST:-127.0.0.1}"
export MONGO_URL="${MONGO_URL:-127.0.0.1}"
[ -n "${MDSS_AES_PASSPHRASE:-}" ] || export MDSS_AES_PASSPHRASE="$(cat "$_root/.local/aes-passphrase" 2>/dev/null)"
[ -n "${SISL_ENCRYPTION_KEY:-}" ] || export SISL_ENCRYPTION_KEY="$(cat "$_root/.local/sisl-key" 2>/dev/null)"
[ -n "${AppSettings__Secret:-}" ] || export AppSettings__Secret="$(cat "$_root/.local/jwt-secret" 2>/dev/null)"
export AZURE_FILES_ENDPOINT="${AZURE_FILES_ENDPOINT:-http://127.0.0.1:8012/{0}}"
export GOOGLE_CLOUD_STORAGE_ENDPOINT="${GOOGLE_CLOUD_STORAGE_ENDPOINT:-http://127.0.0.1:8011/}"
export ALIBABA_OSS_ROOT="${ALIBABA_OSS_ROOT:-$_root/.local/oss}"
if [ -s "$_root/.local/graph-server.crt" ]; then
  export GRAPH_BASE_URL="${GRAPH_BASE_URL:-https://127.0.0.1:8010/v1.0}" GRAPH_AUTHORITY_HOST="${GRAPH_AUTHORITY_HOST:-https://127.0.0.1:8010/}"
  # 003's Azure Blob clients: azurite (https) and the Graph stand-in's token endpoint
  export AZURE_BLOB_ENDPOINT="${AZURE_BLOB_ENDPOINT:-https://127.0.0.1:10000/{0}}" AZURE_BLOB_AUTHORITY_HOST="${AZURE_BLOB_AUTHORITY_HOST:-https://127.0.0.1:8010/}"
  if [ -s "$_root/.local/ca-bundle.pem" ]; then export SSL_CERT_FILE="$_root/.local/ca-bundle.pem"; fi
fi
export RABBITMQ_DEFAULT_USER="${RABBITMQ_DEFAULT_USER:-guest}" RABBITMQ_DEFAULT_PASS="${RABBITMQ_DEFAULT_PASS:-guest}"
