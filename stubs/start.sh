#!/usr/bin/env bash
# Builds the add-in with the stand-in Outlook and the stand-in tools, installs the tools,
# registers the add-in and starts the stand-in Outlook with it loaded. Arguments go to the
# stand-in Outlook: none (explorer window), "read <mail folder>" or "compose <mail folder>".
set -e
cd "$(dirname "$0")/.."
dotnet build src -nologo -v q
dotnet build stubs/Cryptor -nologo -v q
dotnet build stubs/Signer -nologo -v q
out=src/bin/Debug/net48
export MONO_IOMAP=all MONO_REGISTRY_PATH=$HOME/.mono/registry
mono stubs/Cryptor/bin/Debug/net48/encrypt.exe /install
mono stubs/Signer/bin/Debug/net48/Officesigner.exe /install
mono $out/Outlook.exe /regserver $out/OC_OSOutlookAdd_In.dll
exec mono $out/Outlook.exe "$@"
