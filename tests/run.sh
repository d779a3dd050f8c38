#!/bin/bash
# Builds the stand-ins and the tests, then runs every test under Xvfb inside a network namespace
# made here and removed afterwards. RawSocket binds the one IPv4 address of an interface that is
# up, so the namespace has a veth pair with both ends up and one address, 10.77.0.1/24; its
# loopback is up too (Mono reports it as Unknown, not Up) because traffic to a local address and
# the test host's own connection go through it. Xvfb runs with -noreset: Mono's WinForms closes an
# early X connection, and a server resetting after its last client refuses the next one. Needs root.
set -e
cd "$(dirname "$0")/.."
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
make -s -C stubs
dotnet build tests/SocketMonitor.Tests
ns=smtest$$
ip netns add $ns
trap 'ip netns del $ns' EXIT
ip -n $ns link add smv0 type veth peer name smv1
ip -n $ns addr add 10.77.0.1/24 dev smv0
ip -n $ns link set smv0 up
ip -n $ns link set smv1 up
ip -n $ns link set lo up
ip netns exec $ns env LD_PRELOAD="$PWD/stubs/librawsock.so $PWD/stubs/libkernel32.so" LD_LIBRARY_PATH="$PWD/stubs" \
    xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" dotnet test tests/SocketMonitor.Tests --no-build "$@"
