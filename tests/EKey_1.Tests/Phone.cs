/*
 * Runs the built app as a child process for each test, seeding a preferences JSON file first and
 * reading it back afterwards. Start clears and optionally writes that file, sends the commands on
 * standard input and returns standard output. Preference and SavedDevices read the same file, so
 * they reflect the last Start. Tests run one at a time because they all share that single file.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using EKey_1.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EKey_1.Tests;

// Starts the app as `dotnet run --project src` does, types the commands into the phone stand-in,
// and returns all that it printed.
internal static class Phone
{
    private static readonly string PreferencesFile = Path.Combine(AppContext.BaseDirectory, "preferences.json");

    public static string Start(string commands, params DeviceModel[] savedDevices)
    {
        // Each run starts with no saved state; File.Delete does nothing when the file is absent.
        File.Delete(PreferencesFile);
        if (savedDevices.Length > 0)
        {
            // Devices are stored as a JSON string inside a string-to-string JSON map, so they are
            // serialized twice.
            var values = new Dictionary<string, string> { ["SavedDevices"] = JsonSerializer.Serialize(savedDevices) };
            File.WriteAllText(PreferencesFile, JsonSerializer.Serialize(values));
        }

        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "EKey_1.dll")}\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardOutputEncoding = Encoding.UTF8,
        };
        using var app = Process.Start(start)!;
        app.StandardInput.Write(commands + "\nquit\n");
        // Closing the input stream marks the end of input after the appended quit.
        app.StandardInput.Close();
        // All output is read before WaitForExit so that a full output pipe cannot block both
        // processes.
        string output = app.StandardOutput.ReadToEnd();
        app.WaitForExit();
        Assert.Equal(0, app.ExitCode);
        return output;
    }

    public static string? Preference(string key) => File.Exists(PreferencesFile)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PreferencesFile))!.GetValueOrDefault(key)
        : null;

    public static List<DeviceModel> SavedDevices() =>
        JsonSerializer.Deserialize<List<DeviceModel>>(Preference("SavedDevices") ?? "[]")!;

    // The screen printed after the last command.
    public static string LastScreen(string output) => output[output.LastIndexOf("== ")..];

    /// <summary>
    /// Counts non-overlapping occurrences: "banana" split on "a" gives 4 pieces, so 3.
    /// </summary>
    public static int Count(string output, string text) => output.Split(text).Length - 1;
}
