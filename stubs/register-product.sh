#!/bin/sh
# Stand-in for the BELRAVEL product installer (a host program, not rebuilt here): records an installed
# product KEY (e.g. AZ191X64, AZ380X64) with its root folder ROOT the way the installer does in the Windows
# registry (HKLM\SOFTWARE\BelneLia\Setup\Products\KEY\Destinations, string value ELTALOR = ROOT), but in
# Mono's file registry store under $MONO_REGISTRY_PATH, and creates ROOT/Workspaces and ROOT/WorkspaceLibraries.
# Mono keeps key folders in lower case and lists subkeys by folder name, so an empty folder with KEY's own
# spelling stands beside the lower-case one (BELRAVELEnvironment matches "AZ191" case-sensitively).
set -e
if [ $# -ne 2 ] || [ -z "$MONO_REGISTRY_PATH" ]; then
  echo "usage: MONO_REGISTRY_PATH=DIR $0 KEY ROOT" >&2
  exit 2
fi
key=$1
root=${2%/}/
products=$MONO_REGISTRY_PATH/LocalMachine/software/belnelia/setup/products
lower=$(printf '%s' "$key" | tr 'A-Z' 'a-z')
mkdir -p "$products/$lower/destinations" "$products/$key" "${root}Workspaces" "${root}WorkspaceLibraries"
cat > "$products/$lower/destinations/values.xml" <<XML
<values>
<value name="ELTALOR"
type="string">$root</value>
</values>
XML
