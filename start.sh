#!/usr/bin/env bash
# Starts the API stand-in (stubs/ApiServer) and the app on the phone stand-in (stubs/AndroidHost),
# with the app's settings pointing at the server. Arguments go to the app as intent extras, e.g.
#   ./start.sh title="Hello" message="A notification"
# Ctrl+C stops both.
set -euo pipefail
cd "$(dirname "$0")"

URL="http://127.0.0.1:5080"
HOSTPORT="${URL#http://}"

# The build's output is shown only when it fails.
build() {
    local log
    log=$(dotnet build "$1" -nologo -v q 2>&1) || { echo "$log" >&2; exit 1; }
}
build stubs/AndroidHost/AndroidHost.csproj
build stubs/ApiServer/ApiServer.csproj

dotnet run --no-build --project stubs/ApiServer -- --urls "$URL" &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT

until (exec 3<>"/dev/tcp/${HOSTPORT%:*}/${HOSTPORT#*:}") 2>/dev/null; do
    kill -0 $SERVER 2>/dev/null || { echo "The API stand-in did not start." >&2; exit 1; }
    sleep 0.2
done

export GALVAFEN_FACEBOOK_URL="$URL/facebook/" GALVAFEN_FOURSQUARE_URL="$URL/foursquare/" GALVAFEN_YELP_URL="$URL/yelp/" \
    GALVAFEN_ZOMATO_URL="$URL/zomato/" GALVAFEN_GOOGLE_MAPS_URL="$URL/googlemaps/" GALVAFEN_GOOGLE_APIS_URL="$URL/googleapis/" \
    GALVAFEN_MOBILEPAYMENT_URL="$URL/mobilepayment/"
GALVAFEN_API_URL="$URL/" GALVAFEN_LOYALTY_URL="$URL/" GALVAFEN_SOCKET_URL="ws://$HOSTPORT" dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll "$@"
