/*
 * Defines XmlSerializer models for two Maven XML files: the POM, as Project with its parent and
 * profile module lists, and the user settings file, as Settings with proxies, servers, mirrors,
 * profiles and repositories. NamespaceAgnosticXmlReader feeds a stream to the serializer and
 * reports every element's namespace as empty. That lets element names bound without a namespace
 * match POMs that declare one. XmlSerializer skips any element not mapped here instead of failing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Peldera.SourceResolver.Maven.Models;

/// <summary>
/// Hooks into XML parsing before deserializing to the model class.
/// We are removing the namespace to make the deserialisation easier.
/// </summary>
internal sealed class NamespaceAgnosticXmlReader : XmlTextReader
{
    /// <summary>
    /// DTD processing is prohibited and no resolver is set, so a document containing a DTD fails
    /// with an XmlException and no external resource is fetched.
    /// </summary>
    public NamespaceAgnosticXmlReader(Stream stream) : base(stream)
    {
        DtdProcessing = DtdProcessing.Prohibit;
        XmlResolver = null;
    }

    public override string NamespaceURI => string.Empty;
}

/// <summary>
/// Root binding for a POM. Version is nullable because a POM may omit it and take it from its
/// parent.
/// </summary>
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
[XmlRoot("project")]
public sealed class Project
{
    [XmlElement("groupId")]
    public string GroupId { get; set; } = null!;

    [XmlElement("artifactId")]
    public string ArtifactId { get; set; } = null!;

    [XmlElement("version")]
    public string? Version { get; set; }

    /// <summary>
    /// Reads lists written as &lt;modules&gt;&lt;module&gt;. If the wrapper is absent, the list
    /// stays as the empty one created here.
    /// </summary>
    [XmlArray("modules")]
    [XmlArrayItem("module")]
    public List<string> Modules { get; set; } = new();

    [XmlElement("parent")]
    public PomParent? Parent { get; set; }

    /// <summary>
    /// Only each profile's own module list is bound; all other profile content is ignored.
    /// </summary>
    [XmlArray("profiles")]
    [XmlArrayItem("profile")]
    public List<PomProfile> Profiles { get; set; } = new();
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class PomParent
{
    [XmlElement("groupId")]
    public string GroupId { get; set; } = null!;

    [XmlElement("artifactId")]
    public string ArtifactId { get; set; } = null!;

    [XmlElement("version")]
    public string? Version { get; set; }

    /// <summary>
    /// The relativePath is kept exactly as written and is null when the parent entry gives none.
    /// </summary>
    [XmlElement("relativePath")]
    public string? RelativePath { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class PomProfile
{
    [XmlArray("modules")]
    [XmlArrayItem("module")]
    public List<string> Modules { get; set; } = new();
}

/// <summary>
/// Unlike Project, this root is bound to the Maven settings namespace URI, so its element name is
/// matched together with that namespace.
/// </summary>
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
[XmlRoot("settings", Namespace = "http://maven.apache.org/SETTINGS/1.0.0")]
public sealed class Settings
{
    [XmlElement("localRepository")]
    public string LocalRepository { get; set; }

    /// <summary>
    /// Flags such as interactiveMode and offline stay as raw text; no boolean conversion is
    /// applied.
    /// </summary>
    [XmlElement("interactiveMode")]
    public string InteractiveMode { get; set; }

    [XmlElement("offline")]
    public string Offline { get; set; }

    [XmlElement("pluginGroups")]
    public PluginGroups PluginGroups { get; set; }

    [XmlElement("proxies")]
    public Proxies Proxies { get; set; }

    [XmlElement("servers")]
    public Servers Servers { get; set; }

    [XmlElement("mirrors")]
    public Mirrors Mirrors { get; set; }

    [XmlElement("profiles")]
    public Profiles Profiles { get; set; }

    [XmlElement("activeProfiles")]
    public ActiveProfiles ActiveProfiles { get; set; }
}

/// <summary>
/// Maps a single &lt;pluginGroup&gt; text value.
/// </summary>
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class PluginGroups
{
    [XmlElement("pluginGroup")]
    public string PluginGroup { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Proxies
{
    /// <summary>
    /// XmlElement on a List collects every repeated &lt;proxy&gt; child directly, with no further
    /// wrapper level.
    /// </summary>
    [XmlElement("proxy")]
    public List<Proxy> Proxy { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Servers
{
    /// <summary>
    /// Binds a single &lt;server&gt; child rather than a list.
    /// </summary>
    [XmlElement("server")]
    public Server Server { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Mirrors
{
    [XmlElement("mirror")]
    public Mirror Mirror { get; set; }
}

/// <summary>
/// Activation criteria for a profile: JDK text, a single property name and value test, and the
/// activeByDefault flag, all kept as strings.
/// </summary>
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Activation
{
    [XmlElement("jdk")]
    public string Jdk { get; set; }

    [XmlElement("property")]
    public Property Property { get; set; }

    [XmlElement("activeByDefault")]
    public string ActiveByDefault { get; set; }
}

/// <summary>
/// Container inside a settings profile; each &lt;repository&gt; becomes one list item.
/// </summary>
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Repositories
{
    [XmlElement("repository")]
    public List<Repository> Repository { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Profile
{
    [XmlElement("id")]
    public string Id { get; set; }

    [XmlElement("activation")]
    public Activation Activation { get; set; }

    [XmlElement("repositories")]
    public Repositories Repositories { get; set; }

    [XmlElement("properties")]
    public Properties Properties { get; set; }

    [XmlElement("pluginRepositories")]
    public PluginRepositories PluginRepositories { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Properties
{
    /// <summary>
    /// Only tomcatPath is mapped; any other element under &lt;properties&gt; is ignored.
    /// </summary>
    [XmlElement("tomcatPath")]
    public string TomcatPath { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Snapshots
{
    [XmlElement("enabled")]
    public string Enabled { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class PluginRepositories
{
    /// <summary>
    /// Plugin repositories reuse the Repository shape of id, url and snapshots.
    /// </summary>
    [XmlElement("pluginRepository")]
    public List<Repository> PluginRepository { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Profiles
{
    /// <summary>
    /// Each repeated &lt;profile&gt; element under &lt;profiles&gt; becomes one list item.
    /// </summary>
    [XmlElement("profile")]
    public List<Profile> Profile { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class ActiveProfiles
{
    /// <summary>
    /// The text of each &lt;activeProfile&gt; element becomes one entry.
    /// </summary>
    [XmlElement("activeProfile")]
    public List<string> ActiveProfile { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Proxy
{
    [XmlElement("id")]
    public string Id { get; set; }

    [XmlElement("active")]
    public string Active { get; set; }

    [XmlElement("protocol")]
    public string Protocol { get; set; }

    [XmlElement("host")]
    public string Host { get; set; }

    /// <summary>
    /// The port is kept as text, with no numeric check here.
    /// </summary>
    [XmlElement("port")]
    public string Port { get; set; }

    [XmlElement("username")]
    public string Username { get; set; }

    [XmlElement("password")]
    public string Password { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Server
{
    [XmlElement("id")]
    public string Id { get; set; }

    [XmlElement("username")]
    public string Username { get; set; }

    [XmlElement("password")]
    public string Password { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Mirror
{
    [XmlElement("id")]
    public string Id { get; set; }

    [XmlElement("mirrorOf")]
    public string MirrorOf { get; set; }

    [XmlElement("url")]
    public string Url { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Property
{
    [XmlElement("name")]
    public string Name { get; set; }

    [XmlElement("value")]
    public string Value { get; set; }
}

[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage]
public sealed class Repository
{
    [XmlElement("id")]
    public string Id { get; set; }

    [XmlElement("url")]
    public string Url { get; set; }

    /// <summary>
    /// Only the enabled flag under snapshots is mapped, as raw text.
    /// </summary>
    [XmlElement("snapshots")]
    public Snapshots Snapshots { get; set; }
}
