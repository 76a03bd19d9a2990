namespace Peldera.SourceResolver.Maven;

/// <summary>
/// Marks the Maven namespace for the registrar's type scan.
/// </summary>
internal interface IAssemblyAnchor;
