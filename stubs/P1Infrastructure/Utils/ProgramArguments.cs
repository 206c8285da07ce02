// Replaces part of the missing P1Infrastructure.Utils library: the command line as named
// parameters ("-Name" alone, or "-Name value", where a value may be a negative number). Names are compared
// ignoring case.
using System.Globalization;
using System.Windows;

namespace P1Infrastructure.Utils;

public class ProgramArguments
{
    private readonly Dictionary<string, string> _named = new(StringComparer.OrdinalIgnoreCase);

    public ProgramArguments(StartupEventArgs e) : this(e.Args)
    {
    }

    public ProgramArguments(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("-"))
                continue;
            var hasValue = i + 1 < args.Length && (!args[i + 1].StartsWith("-") || double.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out _));
            _named[args[i]] = hasValue ? args[++i] : null;
        }
    }

    public bool IsNamedParameter(string name) => _named.ContainsKey(name);

    /// <summary>The value after the name, or null if the parameter is absent or has no value.</summary>
    public string GetNamedParameter(string name) => _named.TryGetValue(name, out var value) ? value : null;

    public int GetNamedParameterAsInt(string name, int defaultValue) =>
        int.TryParse(GetNamedParameter(name), out var value) ? value : defaultValue;
}
