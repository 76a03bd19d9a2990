/*
 * Declares two Python versions; V2 is the zero value and therefore default(PythonVersion).
 */
namespace Peldera.SourceResolver.Infrastructure.ScanArgumentsConfiguration
{
    public enum PythonVersion
    {
        V2,      
        V3,
       
    }
}
