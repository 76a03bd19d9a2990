/*
 * Holds the fields of a Kubernetes pod as printed on one comma-separated line by the JsonPath
 * template. TryParse splits that line back into a record, so the field order in JsonPath and in
 * the switch patterns must match.
 */
using System.Diagnostics.CodeAnalysis;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;

internal sealed record PodMetadata(
    string Name,
    string Namespace,
    string NodeName,
    string Image,
    string ServiceAccount,
    string ServiceAccountName,
    string OwnerKind,
    string OwnerName
) {
    /// <summary>
    /// Only the first container's image and the first owner reference are read.
    /// </summary>
    public const string JsonPath = "{.metadata.name}," +
                                   "{.metadata.namespace}," +
                                   "{.spec.nodeName}," +
                                   "{.spec.containers[0].image}," +
                                   "{.spec.serviceAccount}," +
                                   "{.spec.serviceAccountName}," +
                                   "{.metadata.ownerReferences[0].kind}," +
                                   "{.metadata.ownerReferences[0].name}";

    private const char FieldSeparator = ',';

    /// <summary>
    /// Eight or more fields fill every property and any extras are ignored. Six or seven fields
    /// leave both owner values empty; for example, "p,ns,n,img,sa,san" gives OwnerKind "". Fewer
    /// than six fields return false with a null pod.
    /// </summary>
    public static bool TryParse(string output, [NotNullWhen(true)] out PodMetadata? pod) {
        var fields = output.Split(FieldSeparator);

        switch (fields) {
            case [var name, var ns, var node, var image, var account, var accountName, var ownerKind, var ownerName, ..]: {
                pod = Create(
                    name, ns, node, image, account, accountName, ownerKind, ownerName
                );
                return true;
            }
            case [var name, var ns, var node, var image, var account, var accountName, ..]: {
                pod = Create(
                    name, ns, node, image, account, accountName, string.Empty, string.Empty
                );
                return true;
            }
            default:
                pod = null;
                return false;
        }
    }

    /// <summary>
    /// Trims each field, so spaces around the separators do not end up in the values.
    /// </summary>
    private static PodMetadata Create(
        string name,
        string ns,
        string node,
        string image,
        string account,
        string accountName,
        string ownerKind,
        string ownerName
    )
        => new(
            name.Trim(),
            ns.Trim(),
            node.Trim(),
            image.Trim(),
            account.Trim(),
            accountName.Trim(),
            ownerKind.Trim(),
            ownerName.Trim()
        );
}
