namespace Peldera.SourceResolver.Maven;

/// <summary>
/// Marks the Maven part for the registrar's type scan.
/// </summary>
internal interface IAssemblyAnchor;
