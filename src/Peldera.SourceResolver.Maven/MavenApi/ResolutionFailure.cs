/*
 * One failure entry from the resolver JSON: reason text, failure code and details.
 */
namespace Peldera.SourceResolver.Maven.MavenApi
{
    internal class ResolutionFailure
    {
        public string Reason { get; set; }
        
        public ResolutionFailureCode Code { get; set; }
        
        public string Details { get; set; }
    }
}
