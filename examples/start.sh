#!/bin/bash
# Starts the client once over the example inputs. On the first start the files of this folder are
# copied into the data folder (TOUCHPOINT_DATA, /tmp/touchpoint by default); later starts reuse and
# may be given edited copies. The stand-ins read their inputs from there, Mono's registry and event
# log are kept there, and the GPU helper's window runs under Xvfb.
# Usage: bash examples/start.sh [ProviderName ...]
set -e
here=$(cd "$(dirname "$0")" && pwd)
export TOUCHPOINT_DATA=${TOUCHPOINT_DATA:-/tmp/touchpoint}
[ -f "$TOUCHPOINT_DATA/config.json" ] || { mkdir -p "$TOUCHPOINT_DATA"; cp -r "$here/." "$TOUCHPOINT_DATA/"; }
export WMI_REPOSITORY=$TOUCHPOINT_DATA/wmi-repository.json
export WUA_UPDATES_FILE=$TOUCHPOINT_DATA/updates.json
export CASL_READINGS_FILE=$TOUCHPOINT_DATA/casl-readings.json
export GPU_TEMPERATURES_FILE=$TOUCHPOINT_DATA/gpu-temperatures.json
export MSI_PRODUCTS_FILE=$TOUCHPOINT_DATA/msi-products.tsv
export STORE_RESOURCES_FILE=$TOUCHPOINT_DATA/store-resources.tsv
export MONO_REGISTRY_PATH=$TOUCHPOINT_DATA/registry
export MONO_EVENTLOG_TYPE=local:$TOUCHPOINT_DATA/eventlog
export MONO_IOMAP=all
exec xvfb-run -a mono "$here/../TouchpointAnalyticsClientService/bin/Debug/net48/TouchpointAnalyticsClientService.exe" "$@"
