/*
 * Holds, for each async flow, a flags object tied to one tenant. SetFeatureFlags builds an
 * evaluation context whose "tenant" attribute is the given id and stores a wrapper. Each property
 * of that wrapper calls the evaluator again every time it is read. GetFeatureFlags returns the
 * stored wrapper, or, when nothing was set in the current flow, a new wrapper that evaluates
 * against an empty context.
 */
using Peldera.FeatureFlags;
using Peldera.FeatureFlags.Context;

namespace Peldera.SourceResolver.Infrastructure.FeatureFlags;

/// <summary>Evaluates every flag once for the scan's tenant; a flag is on when the evaluator answers "on".</summary>
public sealed class FeatureFlagsProvider(IContextFeatureFlagsEvaluator evaluator) : IFeatureFlagsProvider
{
    /// <summary>
    /// SetFeatureFlags is synchronous, so its assignment stays visible to its caller and to the
    /// flows that caller starts afterward.
    /// </summary>
    private readonly AsyncLocal<IFeatureFlags> _featureFlags = new();

    public void SetFeatureFlags(string tenantId)
    {
        var context = new FeatureFlagsEvaluationContext { Attributes = { ["tenant"] = tenantId } };
        _featureFlags.Value = new EvaluatedFeatureFlags(name => evaluator.EvaluateFlag(name, context));
    }

    public IFeatureFlags GetFeatureFlags() => _featureFlags.Value ?? new EvaluatedFeatureFlags(name => evaluator.EvaluateFlag(name, new FeatureFlagsEvaluationContext()));

    private sealed class EvaluatedFeatureFlags(Func<string, string> evaluate) : IFeatureFlags
    {
        /// <summary>
        /// The match ignores case, so "On" and "ON" both count; any other answer, null included,
        /// means off.
        /// </summary>
        private bool On(string name) => string.Equals(evaluate(name), "on", StringComparison.OrdinalIgnoreCase);

        public bool SourceResolverJava17Enabled => On(nameof(SourceResolverJava17Enabled));
        public bool MavenTemplateEnabled => On(nameof(MavenTemplateEnabled));
        public bool DeltaScanEnabled => On(nameof(DeltaScanEnabled));
        /// <summary>
        /// A missing or non-numeric answer gives 0. For example, "30" gives 30 and "30s" gives 0.
        /// </summary>
        public int DeltaScanTtl => int.TryParse(evaluate(nameof(DeltaScanTtl)), out var ttl) ? ttl : 0;
        public bool LanguageVersionsEnable => On(nameof(LanguageVersionsEnable));
        public bool FilesGroupUploadEnabled => On(nameof(FilesGroupUploadEnabled));
        public bool RegistriesConfigurationEnabled => On(nameof(RegistriesConfigurationEnabled));
        public bool ScaResolveNugetWithAssetFileEnabled => On(nameof(ScaResolveNugetWithAssetFileEnabled));
        public bool UseQuickAnalysis => On(nameof(UseQuickAnalysis));
        public bool ScaObfuscationEnabled => On(nameof(ScaObfuscationEnabled));
        public bool ScaSecureSandbox => On(nameof(ScaSecureSandbox));
        public bool ScaPnpmScanEnabled => On(nameof(ScaPnpmScanEnabled));
        public bool UvResolverEnabled => On(nameof(UvResolverEnabled));
    }
}
