#!/usr/bin/env bash
# Builds the sample's gems from their gemspecs into a local gem source ($GEM_SOURCE, by default
# /tmp/scaresolver-gem-source) that the sample's Gemfile names.
set -euo pipefail
source_dir="${GEM_SOURCE:-/tmp/scaresolver-gem-source}"
build_dir="$(mktemp -d)"
mkdir -p "$source_dir/gems"
cp "$(dirname "$0")"/*.gemspec "$build_dir"
for spec in "$build_dir"/*.gemspec; do (cd "$build_dir" && gem build --silent "$(basename "$spec")"); done
mv "$build_dir"/*.gem "$source_dir/gems/"
gem generate_index --silent --directory "$source_dir"
rm -rf "$build_dir"
