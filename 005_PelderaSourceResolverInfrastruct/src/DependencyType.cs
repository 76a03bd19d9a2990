namespace Peldera.SourceResolver.Infrastructure;

public enum DependencyType
{
    BOWER,
    MAVEN,
    NPM,
    NUGET,
    PYTHON,
    GRADLE,
    YARN,
    COMPOSER,
    SBT,
    LERNA = 10,
    IVY,
    COCOAPODS,
    CARTHAGE,
    SWIFTPM,
    GOMODULES,
    RUBYGEMS,
    POETRY,
    UNITY,
    CPAN,
    PUB,
    PNPM,
    UV
}
