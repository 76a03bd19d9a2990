namespace Peldera.SourceResolver.RubyGems;

/// <summary>
/// Marks the RubyGems part for the registrar's type scan.
/// </summary>
internal interface IAssemblyAnchor;
