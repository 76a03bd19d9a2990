namespace Peldera.SourceResolver.RubyGems.LockFileProcessor.Parser;

public interface IRubyGemsLockFileParser
{
    /// <summary>
    /// Sources of the last processed lock file (GEM, GIT and PATH sections), in file order.
    /// </summary>
    IReadOnlyList<RubyGemsLockFileSource> Sources { get; }

    /// <summary>
    /// Gems of the DEPENDENCIES section of the last processed lock file (the Gemfile's direct gems).
    /// </summary>
    IReadOnlyList<RubyGemsLockFileRequirement> Dependencies { get; }

    void ProcessFile(string lockFileContent, string lockFilePath);
}
