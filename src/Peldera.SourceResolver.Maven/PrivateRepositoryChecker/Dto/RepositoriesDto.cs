/*
 * Holds repository URLs deserialized from the resolver's JSON file; the parameterless constructor
 * starts with an empty sequence.
 */
namespace Peldera.SourceResolver.Maven.PrivateRepositoryChecker.Dto;

public class RepositoriesDto
{
    public IEnumerable<string> Repositories { get; set; }

    public RepositoriesDto() : this(Enumerable.Empty<string>())
    {}
    public RepositoriesDto(IEnumerable<string> repositories)
    {
        Repositories = repositories;
    }
}
