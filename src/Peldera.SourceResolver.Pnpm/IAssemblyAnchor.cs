namespace Peldera.SourceResolver.Pnpm;

/// <summary>
/// Marks the pnpm namespace for the registrar's type scan.
/// </summary>
internal interface IAssemblyAnchor;
