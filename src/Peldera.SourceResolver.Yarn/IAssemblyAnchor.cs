namespace Peldera.SourceResolver.Yarn;

/// <summary>
/// Marks the yarn namespace for the registrar's type scan.
/// </summary>
internal interface IAssemblyAnchor;
