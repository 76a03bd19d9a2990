/*
 * Declares asynchronous parsing of the file at a path into netrc credential entries.
 */
using System.Threading.Tasks;
using System.Collections.Generic;


namespace Peldera.SourceResolver.Infrastructure.NetRc;

public interface INetRcParser
{
    Task<IEnumerable<NetRcCredential>> Parse(string filePath);
}
