// Stands in for the maven-dependency-plugin `tree` goal (offline): writes the text tree MavenTextTreeRow parses.
package org.example.stub;

import java.io.File;
import java.nio.file.Files;
import java.util.ArrayList;
import java.util.List;
import org.apache.maven.artifact.Artifact;
import org.apache.maven.plugin.AbstractMojo;
import org.apache.maven.plugin.MojoExecutionException;
import org.apache.maven.project.MavenProject;

public class TreeMojo extends AbstractMojo {
    private MavenProject project;
    private File outputFile;
    private String outputType;
    private boolean verbose;

    public void execute() throws MojoExecutionException {
        // project.getArtifacts() is in depth-first order; each trail starts with the project itself.
        List<Artifact> arts = new ArrayList<>(project.getArtifacts());
        StringBuilder sb = new StringBuilder(project.getGroupId() + ":" + project.getArtifactId() + ":"
                + project.getPackaging() + ":" + project.getVersion() + "\n");
        boolean[] more = new boolean[256]; // more[d]: another sibling follows at depth d
        for (int i = 0; i < arts.size(); i++) {
            Artifact a = arts.get(i);
            int d = depth(a);
            more[d] = false;
            for (int j = i + 1; j < arts.size(); j++) {
                int dj = depth(arts.get(j));
                if (dj <= d) { more[d] = dj == d; break; }
            }
            for (int k = 1; k < d; k++) sb.append(more[k] ? "|  " : "   ");
            sb.append(more[d] ? "+- " : "\\- ").append(a.getGroupId()).append(':').append(a.getArtifactId())
              .append(':').append(a.getType()).append(a.hasClassifier() ? ":" + a.getClassifier() : "")
              .append(':').append(a.getBaseVersion()).append(':').append(a.getScope()).append('\n');
        }
        try {
            if (outputFile == null) { getLog().info("\n" + sb); return; }
            File f = outputFile.isAbsolute() ? outputFile : new File(project.getBasedir(), outputFile.getPath());
            if (f.getParentFile() != null) f.getParentFile().mkdirs();
            Files.write(f.toPath(), sb.toString().getBytes("UTF-8"));
            getLog().info("Wrote dependency tree to: " + f);
        } catch (java.io.IOException e) {
            throw new MojoExecutionException("Cannot write " + outputFile, e);
        }
    }

    private static int depth(Artifact a) {
        return a.getDependencyTrail() == null ? 1 : a.getDependencyTrail().size() - 1;
    }
}
