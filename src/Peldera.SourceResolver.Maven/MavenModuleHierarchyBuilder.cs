/*
 * Builds a map of parent and child modules for a set of pom.xml files in a scanned tree. Every
 * file is parsed first, so parent and module references can be matched against any other scanned
 * pom whatever the input order. Each parsed pom then becomes a MavenModule that holds its
 * normalized path, its GAV, its parent's path and its child modules' paths; references to poms
 * outside the scan are dropped. A last pass follows parent links to the top to set RootPom.
 */
using System.IO.Abstractions;
using System.Xml.Serialization;
using Peldera.Infra;
using Peldera.SourceResolver.Maven.Models;

namespace Peldera.SourceResolver.Maven;

internal sealed class MavenModuleHierarchyBuilder(IFileSystem fileSystem)
{
    public async Task<List<MavenModule>> ConstructModulesHierarchy(string baseDirectory, IEnumerable<string> scanFilesRelativePaths)
    {
        var mavenModules = new List<MavenModule>();
        var xmlSerializer = new XmlSerializer(typeof(Project));
        var poms = new List<(string relativePath, string fullPath, Project pom)>();

        foreach (var relativePath in scanFilesRelativePaths)
        {
            var fileFullPath = fileSystem.Path.GetFullPath(fileSystem.Path.Combine(baseDirectory, relativePath));
            // A file that deserializes to null, or cannot be read or parsed, is still added to the
            // list and then skipped in the next loop, so every scanned path stays in the list that
            // parent and module lookups search.
            Project? project;
            try
            {
                await using var fileStream = fileSystem.File.OpenRead(fileFullPath);
                using var xmlReader = new NamespaceAgnosticXmlReader(fileStream);
                project = (Project?)xmlSerializer.Deserialize(xmlReader);
            }
            catch (Exception)
            {
                project = null;
            }

            poms.Add((relativePath, fileFullPath, project!));
        }

        foreach (var (pomFile, pomFileFullPath, pomXml) in poms)
        {
            if (pomXml is null)
            {
                continue;
            }

            var mavenModule = new MavenModule()
            {
                PomPath = NormalizeRelativePath(pomFile) ?? string.Empty,
                Gav = ResolveModuleGav(pomXml),
                Parent = ResolveParentPomPath(baseDirectory, pomFile, pomXml.Parent, poms),
                Modules = ResolveModules(baseDirectory, pomFile, pomXml.Modules, pomXml.Profiles, poms),
            };

            mavenModules.Add(mavenModule);
        }

        foreach (var mavenModule in mavenModules)
        {
            var currentModule = mavenModule;
            // Parent always names a PomPath in this list, because ResolveParentPomPath returns
            // only normalized paths of parsed poms. A module without a parent is its own root.
            while (currentModule.Parent is not null)
            {
                currentModule = mavenModules.First(m => m.PomPath == currentModule.Parent);
            }

            mavenModule.RootPom = currentModule.PomPath;
        }

        return mavenModules;
    }

    private List<string> ResolveModules(string baseDirectory, string pomFileRelativePath, List<string>? pomModules, List<PomProfile>? pomProfiles, List<(string relativePath, string fullPath, Project pom)> poms)
    {
        // The set drops a module that is listed both directly and in one or more profiles.
        var modules = new HashSet<string>();
        var pomFileDirectory = fileSystem.Path.GetDirectoryName(fileSystem.Path.Combine(baseDirectory, pomFileRelativePath));
        if (pomFileDirectory == null)
        {
            return modules.ToList();
        }
        
        var moduleNames = pomModules ?? [];
        foreach (var moduleName in moduleNames)
        {
            AddModule(poms, pomFileDirectory, moduleName, modules);
        }

        var profiles = pomProfiles ?? [];
        // Modules from every profile are included, whether or not the profile would be active.
        foreach (var profile in profiles)
        {
            profile.Modules?.ForEach(module =>
            {
                AddModule(poms, pomFileDirectory, module, modules);
            });
        }

        return modules.ToList();
    }

    private void AddModule(List<(string relativePath, string fullPath, Project pom)> poms, string pomFileDirectory, string module, HashSet<string> modules)
    {
        // A module entry may name a directory or a pom file. With the pom at "/src/pom.xml",
        // "core" becomes "/src/core" and matches "/src/core/pom.xml".
        var moduleFullPath = fileSystem.Path.GetFullPath(fileSystem.Path.Combine(pomFileDirectory, module));
        var moduleTuple = poms.FirstOrDefault(m =>
            m.fullPath == moduleFullPath || m.fullPath == fileSystem.Path.Combine(moduleFullPath, Constants.ManifestFileName));
        // The default tuple has a null pom, so module entries that point outside the scanned files
        // are skipped.
        if (moduleTuple.pom is not null)
        {
            modules.Add(NormalizeRelativePath(moduleTuple.relativePath) ?? string.Empty);
        }
    }

    private static MavenGav? ResolveModuleGav(Project pomXml)
    {
        // A missing group or version is taken from the parent element. For example, an empty
        // groupId with parent groupId "org.x" yields "org.x". The artifactId is never inherited.
        var groupId = pomXml.GroupId.IsNullOrEmpty() ? pomXml.Parent?.GroupId : pomXml.GroupId;
        var version = pomXml.Version.IsNullOrEmpty() ? pomXml.Parent?.Version : pomXml.Version;

        // No GAV is produced when any part is missing or when the group or version still holds a
        // "${" property reference.
        if (groupId.IsNullOrEmpty() || version.IsNullOrEmpty() || pomXml.ArtifactId.IsNullOrEmpty()
            || groupId!.Contains("${") || version!.Contains("${"))
        {
            return null;
        }

        return new MavenGav(groupId!, pomXml.ArtifactId!, version!);
    }

    private string? ResolveParentPomPath(string baseDirectory, string pomFileRelativePath, PomParent? pomParent, List<(string relativePath, string fullPath, Project pom)> poms)
    {
        if (pomParent is null)
        {
            return null;
        }

        // A relativePath element that is present but blank stops the lookup. An absent element
        // falls back to "../pom.xml".
        if (pomParent.RelativePath is not null && string.IsNullOrWhiteSpace(pomParent.RelativePath))
        {
            return null;
        }

        var parentPath = pomParent.RelativePath?.Trim() ?? "../pom.xml";
        var pomFileDirectory = fileSystem.Path.GetDirectoryName(fileSystem.Path.Combine(baseDirectory, pomFileRelativePath));
        if (pomFileDirectory is null)
        {
            return null;
        }

        // Example: "/src/core/pom.xml" with no relativePath gives "/src/pom.xml". A relativePath
        // that names a directory gets "pom.xml" appended.
        var candidateFullPath = fileSystem.Path.GetFullPath(fileSystem.Path.Combine(pomFileDirectory, parentPath));
        if (fileSystem.Directory.Exists(candidateFullPath))
        {
            candidateFullPath = fileSystem.Path.Combine(candidateFullPath, Constants.ManifestFileName);
        }

        var parent = poms.FirstOrDefault(pom => pom.fullPath == candidateFullPath);
        // The pom found at that path counts only if its groupId and artifactId match the ones the
        // child declares; the version is not compared.
        if (parent.pom is null || !IsDeclaredParent(pomParent, parent.pom))
        {
            return null;
        }

        return NormalizeRelativePath(parent.relativePath);
    }

    private static string? NormalizeRelativePath(string? relativePath)
    {
        // Backslashes become '/', so "core\pom.xml" and "core/pom.xml" compare equal when parent
        // links and RootPom are matched.
        return relativePath?.Replace('\\', Path.AltDirectorySeparatorChar);
    }

    private static bool IsDeclaredParent(PomParent pomParent, Project candidatePom)
    {
        // The candidate's own groupId may itself be inherited from its parent element.
        var candidateGroupId = candidatePom.GroupId.IsNullOrEmpty() ? candidatePom.Parent?.GroupId : candidatePom.GroupId;

        return pomParent.GroupId == candidateGroupId && pomParent.ArtifactId == candidatePom.ArtifactId;
    }
}
