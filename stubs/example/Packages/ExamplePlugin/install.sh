#!/bin/sh
# Installer of "Example Plugin" in the sample container (stubs/example). The plugin depends on
# "Example Tool": when that one fails, the updater skips this package.
# Exit code: $GARRANIX_EXAMPLE_EXIT_PLUGIN, 0 when unset. The manifest maps 0 = Success,
# 2 = Success + Warning (with a message), 1 = Failed; any other code counts as Failed.
# With 2 it also writes a line to the updater's warnings file, c:\lorrolio\logs\Garranix
# Warnings.log, which stubs/start keeps under $GARRANIX_WORK.
code="${GARRANIX_EXAMPLE_EXIT_PLUGIN:-0}"
mkdir -p /tmp/garranix-example
echo "ExamplePlugin cwd=$(pwd) args=$* exit=$code" >> /tmp/garranix-example/installs.log
sleep "${GARRANIX_EXAMPLE_SLEEP:-0}"
if [ "$code" -eq 2 ]; then
    echo "Example Plugin kept its old settings." >> "${GARRANIX_WORK:-.}/C:/LORROLIO/Logs/Garranix Warnings.log"
fi
exit "$code"
