namespace ScaResolver.Configuration;

/// <summary>
/// The verb the program runs in
/// </summary>
public enum ExecutionMode
{
    Offline
}

/// <summary>
/// What an SBOM-first scan detects
/// </summary>
public enum DetectionType
{
    Manifest,
    Binary
}

/// <summary>
/// Package manager used for python projects
/// </summary>
public enum PythonPackageManager
{
    Pip,
    Uv
}
