#!/usr/bin/env bash
# Builds the stand-in products (stubs/Products, with mono's mcs) and puts what the server stand-in serves into its data
# folder (default stubs/DsServer/data):
#   Setup/<Key>.zip                 install file of every product but Yj*: <Key>.exe, the stand-in product, version 1.0.0.0
#   Update/Wn|Xj1/1.1.0.0.zip       a newer version (1.1.0.0) of the stand-in for the Wn update and `Upgrade Xj1`
#   oss/res-gs/Download/<Key>Setup.exe   the Yj setup stand-in for Yj1..Yj3
# The stand-in products' resources (named in ResConfig.xml) are kept under oss/res-gs/Pic|Xml.
set -euo pipefail
data="${1:-$(dirname "$0")/../DsServer/data}"; data="$(mkdir -p "$data" && cd "$data" && pwd)"
cd "$(dirname "$0")"
out=bin; mkdir -p "$out"
mc() { mcs -nologo -warn:0 "$@"; }
for v in 1.0.0.0 1.1.0.0; do
  echo "[assembly: System.Reflection.AssemblyVersion(\"$v\")] [assembly: System.Reflection.AssemblyFileVersion(\"$v\")]" > "$out/Version.cs"
  mc -target:winexe -r:System.Windows.Forms -r:System.Drawing -r:System.Xml.Linq -resource:ResConfig.xml,ResConfig.xml \
    -out:"$out/Product-$v.exe" Product.cs "$out/Version.cs"
done
mc -r:System.Xml.Linq -resource:"$out/Product-1.0.0.0.exe",Product.exe -resource:../../res/Products.xml,Products.xml -out:"$out/Setup.exe" Setup.cs
mc -r:System.IO.Compression -r:System.IO.Compression.FileSystem -out:"$out/Zip.exe" Zip.cs
pack() { # version key zip
  mkdir -p "$out/$2" "$(dirname "$3")" && cp "$out/Product-$1.exe" "$out/$2/$2.exe" && mono "$out/Zip.exe" "$3" "$out/$2/$2.exe"
}
for key in $(grep -o 'Key="[^"]*"' ../../res/Products.xml | cut -d'"' -f2); do
  case "$key" in
    Yj*) mkdir -p "$data/oss/res-gs/Download" && cp "$out/Setup.exe" "$data/oss/res-gs/Download/${key}Setup.exe" ;;
    *) pack 1.0.0.0 "$key" "$data/Setup/$key.zip" ;;
  esac
done
for key in Wn Xj1; do
  pack 1.1.0.0 "$key" "$data/Update/$key/1.1.0.0.zip"
  echo "$key 1.1.0.0: the stand-in's newer version" > "$data/Update/$key/1.1.0.0.txt"
done
