#!/usr/bin/env bash
# The Maven install step: Debian's mvn and maven-dependency-plugin (in /usr/share/maven-repo), a settings.xml in the
# project folder ($1, the Maven sample by default) whose mirror points every repository at /usr/share/maven-repo (the
# scan finds it at the project root and passes it to mvn with -s), and the maven-resolver stand-in on PATH.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"; project="${1:-$here/../../samples/maven}"
packages="maven libmaven-dependency-plugin-java junit4"
dpkg -s $packages >/dev/null 2>&1 || { apt-get update && apt-get install -y $packages; }
cat > "$project/settings.xml" <<S
<settings xmlns="http://maven.apache.org/SETTINGS/1.2.0">
  <mirrors><mirror><id>debian</id><mirrorOf>*</mirrorOf><url>file:///usr/share/maven-repo</url></mirror></mirrors>
</settings>
S
ln -sf "$here/maven-resolver" /usr/local/bin/maven-resolver
echo "settings.xml written to $project; maven-resolver is $(command -v maven-resolver)"
