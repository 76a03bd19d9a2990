/*
 * Checks a private dependency type against a fixed list of nine names and returns the list's own
 * spelling, so the casing the user typed never reaches the configuration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ScaResolver.CommandLineArgs.GeneralConfigurations;

/// <summary>
/// Defines valid types of private dependencies
/// </summary>
public static class PrivateDependencyType
{
    private const string Npm = "Npm";
    private const string Nuget = "Nuget";
    private const string Maven = "Maven";
    private const string Python = "Python";
    private const string Php = "Php";
    private const string Ios = "Ios";
    private const string Go = "Go";
    private const string Cpp = "Cpp";
    private const string Ruby = "Ruby";

    private static readonly IEnumerable<string>  PrivateDependencyTypes = new List<string>
    {
        Npm,
        Nuget,
        Maven, 
        Php,
        Python,
        Ios,
        Go,
        Cpp,
        Ruby,
    };

    /// <summary>
    /// Extracts the value and return it in case it is valid if it is invalid throws an exception
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public static string Validate(string value)
    {
        // Blank or null input is not an error; it means no private dependency type was given.
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        // Both sides are lowercased with the invariant culture, so NUGET returns Nuget. The names
        // are distinct ignoring case, so SingleOrDefault can find at most one match.
        var privateDependencyType =  PrivateDependencyTypes.SingleOrDefault(x => x.ToLower(CultureInfo.InvariantCulture)
            .Equals(value.ToLower(CultureInfo.InvariantCulture)));

        if (string.IsNullOrWhiteSpace(privateDependencyType))
        {
            // The error message lists the valid names in list order, from Npm to Ruby.
            throw new ArgumentException($"--private-dependency-type: {value} is not valid. Please specify one of: {string.Join(", ", PrivateDependencyTypes)}");
        }

        return privateDependencyType;
    }
}
