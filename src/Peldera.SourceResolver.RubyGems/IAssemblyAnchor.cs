namespace Peldera.SourceResolver.RubyGems;

/// <summary>
/// Marks the RubyGems namespace for the registrar's type scan.
/// </summary>
internal interface IAssemblyAnchor;
