#!/bin/sh
# Stand-in for the core program that the launcher starts (CORE in src/Launcher.cs): prints its
# working directory, then each argument on a line of its own, and exits with the argument count.
pwd
for a in "$@"; do
    printf '%s\n' "$a"
done
exit $#
