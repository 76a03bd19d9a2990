/*
 * Defines tool environments as shared static instances, each built from an env name, a key and a
 * value that holds an image reference such as name:tag. Subclasses supply resource strings that
 * the public getters replace with defaults when empty, and each instance states whether it is
 * allowed in FedRAMP and whether an environment is allocated. The string operators turn an
 * instance into Env@Key@Value text and resolve text back by its Env part alone.
 */
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Gradle;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Nuget;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Npm;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Python;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments.Poetry;
using Peldera.SourceResolver.Infrastructure;

namespace Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

public abstract class ExecutionEnvironment : Enumeration
{
    /// <summary>
    /// Keys for which SupportsCodeArtifact is true; the default string comparer is case-sensitive,
    /// so a Key must match these uppercase spellings exactly.
    /// </summary>
    private static readonly HashSet<string> CodeArtifactDependencyTypes = new()
    {
        "MAVEN",
        "GRADLE",
        "IVY",
        "SBT"
    };

    protected abstract string MemoryRequest { get; }

    protected abstract string MemoryLimit { get; }

    protected abstract string CpuRequest { get; }

    /// <summary>
    /// Set only by the DependencyType constructor, so environments built through the string-key
    /// constructor, such as Default, report false.
    /// </summary>
    public bool AllocateEnvironment { get; }

    public virtual bool IsAllowedInFedRamp => false;

    public bool SupportsCodeArtifact => CodeArtifactDependencyTypes.Contains(Key);

    /// <summary>
    /// A null value becomes an empty string; AllocateEnvironment stays false.
    /// </summary>
    protected ExecutionEnvironment(string env, string key, string value = null)
        : base(env, key, value ?? string.Empty)
    {
    }

    /// <summary>
    /// The Key is the first DependencyType name made only of uppercase letters whose parsed value
    /// equals dependencyType. Names with lowercase letters or digits are skipped, and First throws
    /// if no name qualifies.
    /// </summary>
    protected ExecutionEnvironment(string env, DependencyType dependencyType, string value = "", bool allocateEnvironment = false)
        : base(env, Enum.GetNames<DependencyType>().First(name => name.All(char.IsUpper) && Enum.Parse<DependencyType>(name) == dependencyType), value)
        => AllocateEnvironment = allocateEnvironment;

    /// <summary>
    /// Joins with a slash, e.g. baseUrl "reg" and Value "tool:abc" give "reg/tool:abc"; Default
    /// gives "reg/".
    /// </summary>
    public string GetDefaultImage(string baseUrl) => $"{baseUrl}/{Value}";

    /// <summary>
    /// Null or empty falls back to the default; a whitespace-only override is not empty, so it
    /// trims to an empty string instead.
    /// </summary>
    public string GetMemoryRequest() =>
        string.IsNullOrEmpty(MemoryRequest) ? "200Mi" : MemoryRequest.Trim();

    public string GetMemoryLimit() =>
        string.IsNullOrEmpty(MemoryLimit) ? "3Gi" : MemoryLimit.Trim();

    public string GetCpuRequest() =>
        string.IsNullOrEmpty(CpuRequest) ? "200m" : CpuRequest.Trim();

    /// <summary>
    /// Exactly one colon is required: "tool:abc" gives ("tool", "abc"), while no colon, or two as
    /// in "host:5000/tool:abc", gives two empty strings.
    /// </summary>
    public (string Image, string Tag) GetImage()
    {
        var parts = Value.Split(':');
        return parts.Length == 2 ? (parts[0], parts[1]) : (string.Empty, string.Empty);
    }

    /// <summary>
    /// E.g. Env "Tool", Key "K" and Value "tool:abc" give "Tool@K@tool:abc"; a null instance
    /// throws.
    /// </summary>
    public static implicit operator string(ExecutionEnvironment executionEnvironment) =>
        $"{executionEnvironment.Env}@{executionEnvironment.Key}@{executionEnvironment.Value}";

    /// <summary>
    /// Only the text before the first @ is read, so "Maven@anything" returns the shared Maven
    /// instance. Unmatched or empty names, including Default's own "none", return Default, and null
    /// text throws.
    /// </summary>
    public static explicit operator ExecutionEnvironment(string text)
    {
        var env = text.Split("@")[0];
        return env switch
        {
            nameof(Bower) => Bower,
            nameof(CocoaPods) => CocoaPods,
            nameof(Composer) => Composer,
            nameof(Cpan) => Cpan,
            nameof(GoModules) => GoModules,
            nameof(GradleJdk8) => GradleJdk8,
            nameof(GradleJdk11) => GradleJdk11,
            nameof(GradleJdk17) => GradleJdk17,
            nameof(GradleJdk21) => GradleJdk21,
            nameof(GradleJdk25) => GradleJdk25,
            nameof(Ivy) => Ivy,
            nameof(Maven) => Maven,
            nameof(NugetDotnet10) => NugetDotnet10,
            nameof(Lerna) => Lerna,
            nameof(Npm6) => Npm6,
            nameof(Npm7) => Npm7,
            nameof(PipPython27) => PipPython27,
            nameof(PipPython311) => PipPython311,
            nameof(PipPython312) => PipPython312,
            nameof(PipPython313) => PipPython313,
            nameof(PipPython314) => PipPython314,
            nameof(PoetryPython311) => PoetryPython311,
            nameof(PoetryPython312) => PoetryPython312,
            nameof(PoetryPython313) => PoetryPython313,
            nameof(PoetryPython314) => PoetryPython314,
            nameof(RubyGems) => RubyGems,
            nameof(Sbt) => Sbt,
            nameof(SwiftPm) => SwiftPm,
            nameof(Uv) => Uv,
            nameof(Yarn) => Yarn,
            _ => Default
        };
    }

    /// <summary>
    /// Created once at type initialization in declaration order; the allocateEnvironment argument
    /// passed here decides AllocateEnvironment for each instance.
    /// </summary>
    public static readonly ExecutionEnvironment Bower = new Bower.Bower();

    public static readonly ExecutionEnvironment CocoaPods = new CocoaPods.CocoaPods(allocateEnvironment: true);

    public static readonly ExecutionEnvironment Composer = new Composer.Composer();

    public static readonly ExecutionEnvironment Cpan = new Cpan.Cpan();

    public static readonly ExecutionEnvironment GoModules = new GoModules.GoModules(allocateEnvironment: true);

    public static readonly ExecutionEnvironment GradleJdk8 = new GradleJdk8();

    public static readonly ExecutionEnvironment GradleJdk11 = new GradleJdk11(allocateEnvironment: true);

    public static readonly ExecutionEnvironment GradleJdk17 = new GradleJdk17();

    public static readonly ExecutionEnvironment GradleJdk21 = new GradleJdk21(allocateEnvironment: false);

    public static readonly ExecutionEnvironment GradleJdk25 = new GradleJdk25(allocateEnvironment: false);

    public static readonly ExecutionEnvironment Ivy = new Ivy.Ivy();

    public static readonly ExecutionEnvironment Maven = new Maven.Maven(allocateEnvironment: true);

    public static readonly ExecutionEnvironment NugetDotnet10 = new NugetDotnet10(allocateEnvironment: true);
    
    public static readonly ExecutionEnvironment Lerna = new Lerna(allocateEnvironment: false);

    public static readonly ExecutionEnvironment Npm6 = new Npm6(allocateEnvironment: false);

    public static readonly ExecutionEnvironment Npm7 = new Npm7(allocateEnvironment: true);

    public static readonly ExecutionEnvironment PipPython27 = new PipPython27();

    public static readonly ExecutionEnvironment PipPython311 = new PipPython311(allocateEnvironment: true);

    public static readonly ExecutionEnvironment PipPython312 = new PipPython312(allocateEnvironment: false);

    public static readonly ExecutionEnvironment PipPython313 = new PipPython313(allocateEnvironment: false);

    public static readonly ExecutionEnvironment PipPython314 = new PipPython314(allocateEnvironment: false);

    public static readonly ExecutionEnvironment PoetryPython311 = new PoetryPython311();

    public static readonly ExecutionEnvironment PoetryPython312 = new PoetryPython312();

    public static readonly ExecutionEnvironment PoetryPython313 = new PoetryPython313();

    public static readonly ExecutionEnvironment PoetryPython314 = new PoetryPython314();

    public static readonly ExecutionEnvironment RubyGems = new RubyGems.RubyGems();

    public static readonly ExecutionEnvironment Sbt = new Sbt.Sbt();

    public static readonly ExecutionEnvironment SwiftPm = new SwiftPm.SwiftPm();

    public static readonly ExecutionEnvironment Uv = new Uv.Uv(allocateEnvironment: false);

    public static readonly ExecutionEnvironment Yarn = new Yarn.Yarn();

    /// <summary>
    /// Env and Key are both "none" and Value is empty, so GetImage returns two empty strings.
    /// </summary>
    public static readonly ExecutionEnvironment Default = new DefaultConfiguration("none", "none");
}
