#!/bin/sh
# Installer of "Example Standard" in the sample container (stubs/example), one of the two
# members of the group "Edition" (checking one unchecks the other).
# Exit code: $GARRANIX_EXAMPLE_EXIT_STANDARD, 0 when unset. The manifest maps 0 = Success,
# 1 = Failed; any other code counts as Failed.
code="${GARRANIX_EXAMPLE_EXIT_STANDARD:-0}"
mkdir -p /tmp/garranix-example
echo "ExampleStandard cwd=$(pwd) args=$* exit=$code" >> /tmp/garranix-example/installs.log
sleep "${GARRANIX_EXAMPLE_SLEEP:-0}"
exit "$code"
