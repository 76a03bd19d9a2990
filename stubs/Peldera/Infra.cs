/*
 * Stand-in for the maker's shared Peldera.Infra library (not served by any registry):
 * the configuration-option attribute, argument guards and the null-safe collection helpers its callers use.
 */
namespace Peldera.Infra;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Interface | AttributeTargets.Class)]
public sealed class ConfigurationOptionsAttribute : Attribute
{
    public bool AllowDefault { get; set; }

    public object DefaultValue { get; set; }

    public string Name { get; set; }
}

public static class Ensure
{
    public static void NotNull(string name, object value)
    {
        if (value == null) throw new ArgumentNullException(name);
    }

    public static void NotNullOrWhitespace(string name, string value)
    {
        if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException($"{name} should not be empty", name);
    }

    public static void That(string message, bool condition)
    {
        if (!condition) throw new ArgumentException(message);
    }
}

public static class EnumerableExtensions
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();
}

public static class InfraExtensions
{
    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    public static bool IsNullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);

    public static bool EqualsIgnoreCase(this string value, string other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

    public static T[] ToSingleItemArray<T>(this T item) => [item];

    public static async Task<MemoryStream> CopyToNewMemoryStreamAsync(this Stream stream)
    {
        var memoryStream = new MemoryStream();
        await stream.CopyToAsync(memoryStream);
        memoryStream.Position = 0;
        return memoryStream;
    }

    public static Stream ToStream(this string value) => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty));

    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> items)
    {
        foreach (var (key, value) in items) target[key] = value;
    }
}

/// <summary>
/// Builds a configuration interface whose properties are read from environment variables of the same name
/// (or the attribute's Name), falling back to the attribute's DefaultValue.
/// </summary>
public static class ConfigurationProvider
{
    public static T LoadFromEnvironmentVariables<T>() where T : class =>
        System.Reflection.DispatchProxy.Create<T, ConfigurationRegistration.ConfigurationProxy>();
}

/// <summary>
/// Registers such a configuration in the container.
/// </summary>
public static class ConfigurationRegistration
{
    public static T RegisterConfiguration<T>(this Autofac.ContainerBuilder builder) where T : class
    {
        var configuration = ConfigurationProvider.LoadFromEnvironmentVariables<T>();
        Autofac.RegistrationExtensions.RegisterInstance(builder, configuration).As<T>();
        return configuration;
    }

    public class ConfigurationProxy : System.Reflection.DispatchProxy
    {
        private readonly Dictionary<string, object> _values = new();

        protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
        {
            var name = targetMethod.Name[4..];
            if (targetMethod.Name.StartsWith("set_"))
            {
                _values[name] = args[0];
                return null;
            }

            if (_values.TryGetValue(name, out var value)) return value;
            var property = targetMethod.DeclaringType!.GetProperty(name)!;
            var options = property.GetCustomAttributes(typeof(ConfigurationOptionsAttribute), true)
                .OfType<ConfigurationOptionsAttribute>().FirstOrDefault();
            var text = Environment.GetEnvironmentVariable(options?.Name ?? name);
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (text != null) return _values[name] = type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type);
            if (options?.DefaultValue != null) return Convert.ChangeType(options.DefaultValue, type);
            return property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
        }
    }
}
