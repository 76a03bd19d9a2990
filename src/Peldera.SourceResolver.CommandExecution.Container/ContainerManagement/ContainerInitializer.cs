/*
 * Works out, once at container startup, where the current process runs. In Kubernetes it reads
 * this pod's metadata with kubectl; otherwise it reads this container's image with docker inspect,
 * both keyed by $HOSTNAME. The parsed values go into static fields exposed through static
 * properties, which ContainerCommandExecutor reads to name the target container and job. Start
 * must therefore have run before commands are routed into containers. Failures are only logged and
 * leave the values empty.
 */
using Autofac;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.SourceResolver.CommandExecution.ExecutionEnvironments;

namespace Peldera.SourceResolver.CommandExecution.Container.ContainerManagement;

/// <summary>
/// Autofac calls Start on IStartable components when the container is built, and
/// ContainersCommandExecutorRegistrar registers this one as a single instance.
/// </summary>
public sealed class ContainerInitializer : IStartable
{
    private const string ReplicaSetKind = "ReplicaSet";

    private readonly ICommandExecutor _commandExecutor;
    private readonly IContainerConfig _containerConfig;
    private readonly IExtendedLogger _logger;

    /// <summary>
    /// The fields are static so that other classes can read the values without a reference. Each
    /// new instance resets them all to empty, so constructing a second instance wipes out the
    /// values from an earlier Start.
    /// </summary>
    private static string _serviceAccountName;
    private static string _serviceAccount;
    private static string _releaseName;
    private static string _namespace;
    private static string _nodeName;
    private static string _image;
    private static string _name;
    private static string _packageManagersPodName;
    private static string _ownerDeploymentName;

    public ContainerInitializer(ICommandExecutor commandExecutor, IContainerConfig containerConfig, IExtendedLogger logger)
    {
        _commandExecutor = commandExecutor;
        _containerConfig = containerConfig;

        _serviceAccountName = string.Empty;
        _serviceAccount = string.Empty;
        _releaseName = string.Empty;
        _namespace = string.Empty;
        _nodeName = string.Empty;
        _image = string.Empty;
        _name = string.Empty;
        _packageManagersPodName = string.Empty;
        _ownerDeploymentName = string.Empty;

        _logger = logger;
    }

    /// <summary>
    /// Like the other getters here, this turns null into an empty string, so readers never see
    /// null.
    /// </summary>
    public static string Name
    {
        get => string.IsNullOrEmpty(_name) ? string.Empty : _name;
        private set => _name = value;
    }

    public static string PackageManagersPodName
    {
        get => string.IsNullOrEmpty(_packageManagersPodName) ? string.Empty : _packageManagersPodName;
        // Unlike the other setters, this one is public, so code outside this class supplies the
        // package-managers pod name. Setting it makes ContainerCommandExecutor exec into
        // "job/<name>".
        set => _packageManagersPodName = value;
    }

    public static string ReleaseName
    {
        get => string.IsNullOrEmpty(_releaseName) ? string.Empty : _releaseName;
        private set => _releaseName = value;
    }

    public static string Namespace
    {
        get => string.IsNullOrEmpty(_namespace) ? string.Empty : _namespace;
        private set => _namespace = value;
    }

    public static string NodeName
    {
        get => string.IsNullOrEmpty(_nodeName) ? string.Empty : _nodeName;
        private set => _nodeName = value;
    }

    public static string Image
    {
        get => string.IsNullOrEmpty(_image) ? string.Empty : _image;
        private set => _image = value;
    }

    public static string ServiceAccount
    {
        get => string.IsNullOrEmpty(_serviceAccount) ? string.Empty : _serviceAccount;
        private set => _serviceAccount = value;
    }

    public static string ServiceAccountName
    {
        get => string.IsNullOrEmpty(_serviceAccountName) ? string.Empty : _serviceAccountName;
        private set => _serviceAccountName = value;
    }

    public static string OwnerDeploymentName
    {
        get => string.IsNullOrEmpty(_ownerDeploymentName) ? string.Empty : _ownerDeploymentName;
        private set => _ownerDeploymentName = value;
    }

    /// <summary>
    /// The request uses ExecutionEnvironment.Default, so even through the decorated
    /// ICommandExecutor it runs on the local executor. Start is synchronous, so the call blocks
    /// with GetAwaiter().GetResult().
    /// </summary>
    public void Start()
    {
        string podInformationScript = _containerConfig.IsKubernetes
            ? "kubectl get pod $HOSTNAME -o=jsonpath='" + PodMetadata.JsonPath + "'"
            : "docker inspect -f '{{.Config.Image}}' $HOSTNAME";

        var commandRequest = new CommandRequest("./", podInformationScript, ExecutionEnvironment.Default)
        {
            Root = true
        };

        var commandResult = _commandExecutor.ExecuteCommand(commandRequest).GetAwaiter().GetResult();

        if (commandResult.Success)
        {
            if (_containerConfig.IsKubernetes)
            {
                KubernetesOutput(commandResult);
            }
            else
            {
                DockerOutput(commandResult);
            }
        }
        else
        {
            _logger.Error("The node name has not been defined!", exception: null, additionalData: commandResult);
        }
    }

    private void KubernetesOutput(CommandResult commandResult)
    {
        // If parsing fails, no value is set and every property stays empty.
        if (!PodMetadata.TryParse(commandResult.Output, out var metadata))
        {
            _logger.Error("Required job values are not defined!", exception: null, additionalData: commandResult);
            return;
        }

        Name = metadata.Name;
        SetReleaseName(metadata.Name);
        Namespace = metadata.Namespace;
        NodeName = metadata.NodeName;
        Image = metadata.Image;
        ServiceAccount = metadata.ServiceAccount;
        ServiceAccountName = metadata.ServiceAccountName;
        SetOwnerDeploymentName(metadata.OwnerKind, metadata.OwnerName);
    }

    /// <summary>
    /// Keeps a deployment name only for ReplicaSet owners, by dropping the last dash-separated
    /// segment: "web-7d9f8" gives "web". A name with no dash, a dash only at index 0, any other
    /// kind or an empty name gives empty.
    /// </summary>
    private static void SetOwnerDeploymentName(string ownerKind, string ownerName)
    {
        if (!string.Equals(ownerKind, ReplicaSetKind, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(ownerName))
        {
            OwnerDeploymentName = string.Empty;
            return;
        }

        var lastDashIndex = ownerName.LastIndexOf('-');
        OwnerDeploymentName = lastDashIndex > 0
            ? ownerName[..lastDashIndex]
            : string.Empty;
    }

    private void DockerOutput(CommandResult commandResult)
    {
        if (string.IsNullOrEmpty(commandResult.Output))
        {
            _logger.Error("Docker image not defined.", exception: null, additionalData: commandResult);
            return;
        }

        // Docker mode fills only Image; Name, ReleaseName and the rest stay empty.
        Image = commandResult.Output;
    }

    /// <summary>
    /// Takes everything before the first case-insensitive "source": "myrel-source-resolver-0" gives
    /// "myrel-". A name that starts with "source" (index 0) or does not contain it gives empty.
    /// </summary>
    private static void SetReleaseName(string name)
    {
        var indexOfSource = name.IndexOf("source", StringComparison.InvariantCultureIgnoreCase);

        if (indexOfSource > 0)
        {
            ReleaseName = name[..indexOfSource];
        }
        else
        {
            ReleaseName = string.Empty;
        }
    }
}
