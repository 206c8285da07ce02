/*
 * Loads a list of named test cases from TestCase.json in the application's execution folder and
 * exposes their names and a printable summary. LoadJson returns false only when reading or parsing
 * throws; a missing file is logged and still returns true with the list left null, in which case
 * Names is empty and ToString reports no test cases.
 */
using P1Infrastructure.Logging;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using System.Text.Json;

namespace iXFlight.Tests;

public class TestCases
{
    private List<JsonTemplate> _testCases;

    public List<string> Names => _testCases?.Select(testCase => testCase.Name).ToList() ?? new List<string>();

    public TestCases()
    {
    }

    internal class JsonTemplate
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Refly { get; set; }

        public override string ToString()
        {
            return $"\n\tName: {Name}\n\tDesription: {Description}\n\tRefly: {Refly}";
        }
    }

    /// <summary>
    /// The cast requires the running application object to be App.
    /// </summary>
    static readonly string ProgramDataFolder = ((App)System.Windows.Application.Current).ExecutionFolder;

    public bool LoadJson()
    {
        try
        {
            var jsonFile = Path.Combine(ProgramDataFolder, Path.GetFileName("TestCase.json"));
            if (File.Exists(jsonFile))
            {
                var jsonString = File.ReadAllText(jsonFile);

                _testCases = JsonSerializer.Deserialize<List<JsonTemplate>>(jsonString);
                Logger.LogDebug(jsonFile + " loaded");
            }
            else
            {
                Logger.LogDebug("No test cases defined");
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    public override string ToString()
    {
        string? list = null;
        if (_testCases != null)
        {
            foreach (var _testCase in _testCases)
            {
                // Appending to a null string works in C#, so the first case starts the text with
                // no prefix.
                list += _testCase.ToString();
            }
        }
        else
            list = "No testcases found";
        return list;
    }
}
