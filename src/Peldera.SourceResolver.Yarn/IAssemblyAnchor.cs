namespace Peldera.SourceResolver.Yarn;

/// <summary>
/// Marks the yarn part for the registrar's type scan.
/// </summary>
internal interface IAssemblyAnchor;
