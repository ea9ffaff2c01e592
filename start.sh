#!/usr/bin/env bash
# Builds the mod and the stand-ins, then starts the Nexus Mods API stand-in and, in game/, the game
# stand-in with the mod; the server stops when the game ends. Arguments go to the mod's build.
set -e
cd "$(dirname "$0")"
dotnet build stubs/NexusApi -v q -o build/NexusApi
dotnet build/NexusApi/NexusApi.dll 5081 stubs/NexusApi/mods.json &
trap "kill $!" EXIT
dotnet build stubs/Game -v q -o build/Game
dotnet publish src -v q -o build/mod "$@"
mkdir -p game/Mods
cp build/mod/UpdatesChecker.dll build/mod/Newtonsoft.Json.dll game/Mods/
cd game
NEXUS_API_URL=http://127.0.0.1:5081/v2/graphql dotnet ../build/Game/Game.dll
