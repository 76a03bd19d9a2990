/*
 * Stand-in for the maker's Peldera.FeatureFlags library (a feature-flag service that cannot be reached here):
 * the evaluator interface and its context, as their callers use them.
 */
namespace Peldera.FeatureFlags.Context
{
    public sealed class FeatureFlagsEvaluationContext
    {
        public Dictionary<string, string> Attributes { get; set; } = new();
    }
}

namespace Peldera.FeatureFlags
{
    using Peldera.FeatureFlags.Context;

    public interface IContextFeatureFlagsEvaluator
    {
        string EvaluateFlag(string featureFlagKey, FeatureFlagsEvaluationContext context);
    }
}
