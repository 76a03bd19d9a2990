#!/usr/bin/env bash
# Stands in for downloading maven-dependency-plugin (and `mvn install`): builds the offline `tree` stand-in
# (TreeMojo.java + META-INF/maven/plugin.xml) and lays it, plus the sample's external artifacts
# org.example:greeting:1.0 -> org.example:words:1.0, into the local repo ($1 or ~/.m2/repository) by hand.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"; repo="${1:-$HOME/.m2/repository}"; tmp="$(mktemp -d)"; trap 'rm -rf "$tmp"' EXIT
pom() { # group artifact version packaging [dep-group dep-artifact dep-version]
  local d="$repo/${1//.//}/$2/$3"; mkdir -p "$d"
  { echo "<project><modelVersion>4.0.0</modelVersion><groupId>$1</groupId><artifactId>$2</artifactId><version>$3</version><packaging>$4</packaging>"
    [ -n "${5:-}" ] && echo "<dependencies><dependency><groupId>$5</groupId><artifactId>$6</artifactId><version>$7</version></dependency></dependencies>"
    echo "</project>"; } > "$d/$2-$3.pom"
  echo "$d/$2-$3.jar"
}
mkdir -p "$tmp/classes" "$tmp/empty"
javac -nowarn -d "$tmp/classes" -cp "/usr/share/maven/lib/*" "$here/TreeMojo.java"
# 2.8 is the version Maven 3.8's super POM pins for the `dependency:` prefix; 3.6.1 is the cloud command's.
for v in 2.8 3.6.1; do
  mkdir -p "$tmp/classes/META-INF/maven"
  sed "s|<version>3.6.1</version>|<version>$v</version>|" "$here/META-INF/maven/plugin.xml" > "$tmp/classes/META-INF/maven/plugin.xml"
  jar cf "$(pom org.apache.maven.plugins maven-dependency-plugin $v maven-plugin)" -C "$tmp/classes" .
done
g="$repo/org/apache/maven/plugins"
cat > "$g/maven-metadata-local.xml" <<X
<metadata><plugins><plugin><name>maven-dependency-plugin</name><prefix>dependency</prefix><artifactId>maven-dependency-plugin</artifactId></plugin></plugins></metadata>
X
cat > "$g/maven-dependency-plugin/maven-metadata-local.xml" <<X
<metadata><groupId>org.apache.maven.plugins</groupId><artifactId>maven-dependency-plugin</artifactId><versioning><latest>3.6.1</latest><release>3.6.1</release><versions><version>2.8</version><version>3.6.1</version></versions><lastUpdated>20240101000000</lastUpdated></versioning></metadata>
X
jar cf "$(pom org.codehaus.plexus plexus-utils 1.1 jar)" -C "$tmp/empty" . # Maven adds it to every plugin's classpath
jar cf "$(pom org.example words 1.0 jar)" -C "$tmp/empty" .
jar cf "$(pom org.example greeting 1.0 jar org.example words 1.0)" -C "$tmp/empty" .
echo "installed into $repo"
