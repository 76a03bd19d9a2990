/*
 * Stand-in for the maker's Peldera.Logging libraries (not served by any registry): the extended logger
 * that the resolver writes messages and metrics through, backed by Microsoft.Extensions.Logging.
 */
using Microsoft.Extensions.Logging;
using Peldera.Logging.Metrics;

namespace Peldera.Logging.Abstractions.Interfaces
{
    public interface IExtendedLogger
    {
        void Debug(string message, Exception exception = null, object additionalData = null);

        void Info(string message, object additionalData = null);

        void Warning(string message, Exception exception = null, object additionalData = null);

        void Error(string message, Exception exception = null, object additionalData = null);

        void WriteMetric(IMetric metric);
    }

    public sealed class ExtendedLogger : IExtendedLogger
    {
        private readonly ILogger _logger;

        public ExtendedLogger(ILogger logger)
        {
            _logger = logger;
        }

        public void Debug(string message, Exception exception = null, object additionalData = null) =>
            Write(LogLevel.Debug, message, exception, additionalData);

        public void Info(string message, object additionalData = null) => Write(LogLevel.Information, message, null, additionalData);

        public void Warning(string message, Exception exception = null, object additionalData = null) =>
            Write(LogLevel.Warning, message, exception, additionalData);

        public void Error(string message, Exception exception = null, object additionalData = null) =>
            Write(LogLevel.Error, message, exception, additionalData);

        public void WriteMetric(IMetric metric) =>
            _logger.LogTrace("Metric {Name} {Type} {Value} {Dimensions}", metric.Name, metric.Type, metric.Value,
                string.Join(", ", (metric.Dimensions ?? new Dictionary<string, string>()).Select(d => $"{d.Key}={d.Value}")));

        private void Write(LogLevel level, string message, Exception exception, object additionalData)
        {
            if (additionalData == null) _logger.Log(level, exception, "{Message}", message);
            else _logger.Log(level, exception, "{Message} {@AdditionalData}", message, additionalData);
        }
    }
}

namespace Peldera.Logging.Metrics
{
    public enum MetricType
    {
        Simple,
        Counter,
        Timer
    }

    public interface IMetric
    {
        string Name { get; }

        double Value { get; set; }

        MetricType Type { get; set; }

        Dictionary<string, string> Dimensions { get; set; }

        Dictionary<string, double> Measurements { get; set; }
    }

    public class ExtendedMetric : IMetric
    {
        public ExtendedMetric(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public double Value { get; set; }

        public MetricType Type { get; set; }

        public Dictionary<string, string> Dimensions { get; set; } = new();

        public Dictionary<string, double> Measurements { get; set; } = new();
    }
}

namespace Peldera.Logging.Metrics.Extensions
{
    using Peldera.Logging.Abstractions.Interfaces;

    public sealed class MetricBuilder
    {
        private readonly IExtendedLogger _logger;
        private readonly ExtendedMetric _metric;

        public MetricBuilder(IExtendedLogger logger, string name)
        {
            _logger = logger;
            _metric = new ExtendedMetric(name);
        }

        public MetricBuilder WithDimension(string name, string value)
        {
            _metric.Dimensions[name] = value;
            return this;
        }

        public MetricBuilder WithCountValue(double value = 1)
        {
            _metric.Type = MetricType.Counter;
            _metric.Value = value;
            return this;
        }

        public MetricBuilder WithMillisecondsValue(double milliseconds)
        {
            _metric.Type = MetricType.Timer;
            _metric.Value = milliseconds;
            return this;
        }

        public void Send() => _logger.WriteMetric(_metric);
    }

    public static class MetricExtensions
    {
        public static MetricBuilder BuildMetric(this IExtendedLogger logger, string name) => new(logger, name);
    }
}
