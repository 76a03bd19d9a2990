/*
 * Base class for string-backed enumerations: each instance holds an environment, a key and a
 * value, prints as its value and orders by its value ignoring case.
 */
using System.Reflection;

namespace Peldera.SourceResolver.Infrastructure
{
    public abstract class Enumeration : IComparable
    {
        protected Enumeration(string env, string key, string value)
        {
            Env = env;
            Key = key;
            Value = value;
        }
        
        public string Env { get; }
        
        public string Key { get; }
        protected string Value { get; }

        public override string ToString()
        {
            return Value;
        }
        
        public static IEnumerable<T> GetAll<T>() where T : Enumeration{
            // Reads only public static fields declared on T itself; a field whose value is not a T
            // makes Cast throw when the result is enumerated.
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Select(f => f.GetValue(null))
                .Cast<T>();
        }
        
        public int CompareTo(object? other) => string.Compare(Value, ((Enumeration?)other)?.Value, StringComparison.InvariantCultureIgnoreCase);
    }
}
