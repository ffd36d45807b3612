#!/bin/sh
# Stand-in for the light controller: a pseudo-terminal at PATH (default /tmp/lightctl) that
# answers each command line by echoing it. Stop it with Ctrl-C.
exec socat pty,link="${1:-/tmp/lightctl}",raw,echo=0 EXEC:cat
