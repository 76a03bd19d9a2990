namespace Peldera.SourceResolver.Pnpm;

/// <summary>
/// Marks the pnpm part for the registrar's type scan.
/// </summary>
internal interface IAssemblyAnchor;
