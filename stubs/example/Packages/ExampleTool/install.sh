#!/bin/sh
# Installer of "Example Tool" in the sample container (stubs/example). The updater copies this
# folder to the CopyTarget /tmp/garranix-example/target and runs it from there.
# Exit code: $GARRANIX_EXAMPLE_EXIT_TOOL, 0 when unset. The manifest maps 0 = Success,
# 1 = Failed, 3 = Success + Reboot; any other code counts as Failed.
# On success (0 or 3) it writes installed.txt beside itself, which the detection "ExampleTool"
# finds by path, so the next run leaves the package unchecked.
code="${GARRANIX_EXAMPLE_EXIT_TOOL:-0}"
mkdir -p /tmp/garranix-example
echo "ExampleTool cwd=$(pwd) args=$* exit=$code" >> /tmp/garranix-example/installs.log
sleep "${GARRANIX_EXAMPLE_SLEEP:-0}"
if [ "$code" -eq 0 ] || [ "$code" -eq 3 ]; then
    echo "Example Tool 1.0.0.0" > "$(dirname "$0")/installed.txt"
fi
exit "$code"
