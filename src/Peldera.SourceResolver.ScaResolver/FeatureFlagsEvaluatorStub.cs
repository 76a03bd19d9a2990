/*
 * Evaluates every feature flag as "off": the table's single entry maps to Off, any other key falls
 * back to Off through GetValueOrDefault, and the context is ignored.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Peldera.FeatureFlags;
using Peldera.FeatureFlags.Context;

namespace Peldera.SourceResolver.ScaResolver;

[ExcludeFromCodeCoverage]
internal sealed class FeatureFlagsEvaluatorStub : IContextFeatureFlagsEvaluator
{
    private const string Off = "off";

    private static readonly Dictionary<string, string> FeatureFlagsValues = new()
    {
        {
            string.Empty, Off
        }
    };

    public string EvaluateFlag(string featureFlagKey, FeatureFlagsEvaluationContext context)
    {
        return FeatureFlagsValues.GetValueOrDefault(featureFlagKey, Off);
    }
}
