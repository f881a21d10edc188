#!/usr/bin/env bash
# The start: builds and starts the server stand-in (stubs/ToaServer) in the background and the player
# (example/ToaPlayer) on this terminal, the player trusting the server's own https certificate.
# A second player: run it again in another terminal while the first runs; it finds the server answering and starts
# only a player (its saved files in <TOA_START_PATH>/player2 unless TOA_DATA_PATH says otherwise).
# Settings: TOA_SERVER_HTTP_PORT (8080), TOA_SERVER_TCP_PORT (9000), TOA_SERVER_PHOTON_PORT (9001, the Photon relay),
# TOA_SERVER_MATCHMAKING_DELAY_MS (1500, the wait for another player before the AI), TOA_SERVER_MAINTENANCE=true,
# TOA_SERVER_MIN_CLIENT_VERSION (a player of a lower version is outdated; default: the server's settings.json),
# TOA_DATA_PATH (the player's saved files; default: a "data" folder beside it),
# TOA_START_PATH (where the certificate and the server log go; default <temp>/toa-start).
# Arguments go to the player (e.g. --offline). Type commands on stdin: show, press, click, drag, type, wait, quit.
set -euo pipefail
cd "$(dirname "$0")/.."
export TOA_SERVER_HTTP_PORT="${TOA_SERVER_HTTP_PORT:-8080}"
export TOA_SERVER_TCP_PORT="${TOA_SERVER_TCP_PORT:-9000}"
export TOA_SERVER_PHOTON_PORT="${TOA_SERVER_PHOTON_PORT:-9001}"
run="${TOA_START_PATH:-${TMPDIR:-/tmp}/toa-start}"
mkdir -p "$run"
export TOA_SERVER_CERT_PATH="${TOA_SERVER_CERT_PATH:-$run/localhost.pem}"
export TOA_TRUSTED_CERT="$TOA_SERVER_CERT_PATH"

if (exec 3<>"/dev/tcp/127.0.0.1/$TOA_SERVER_HTTP_PORT") 2>/dev/null; then
    export TOA_DATA_PATH="${TOA_DATA_PATH:-$run/player2}"
    echo "Server stand-in already answers on port $TOA_SERVER_HTTP_PORT: another player (data: $TOA_DATA_PATH)"
    exec dotnet example/ToaPlayer/bin/Debug/net10.0/ToaPlayer.dll "$@"
fi

for project in stubs/ToaServer/ToaServer.csproj example/ToaPlayer/ToaPlayer.csproj; do
    dotnet build "$project" -nologo -v q > "$run/build.log" 2>&1 || { cat "$run/build.log" >&2; exit 1; }
done

dotnet stubs/ToaServer/bin/Debug/net10.0/ToaServer.dll > "$run/server.log" 2>&1 &
server=$!
trap 'kill "$server" 2>/dev/null || true' EXIT
until grep -q "Ctrl+C stops" "$run/server.log"; do
    if ! kill -0 "$server" 2>/dev/null; then
        cat "$run/server.log" >&2
        exit 1
    fi
    sleep 0.2
done
echo "Server stand-in: https://localhost:$TOA_SERVER_HTTP_PORT (log: $run/server.log)"
dotnet example/ToaPlayer/bin/Debug/net10.0/ToaPlayer.dll "$@"
