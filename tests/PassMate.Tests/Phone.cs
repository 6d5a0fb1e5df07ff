using System;
using System.Diagnostics;
using System.IO;

namespace PassMate.Tests
{
    /// <summary>Runs the phone stand-in (stubs/Phone) as a process on a data folder of its own, feeding it commands.</summary>
    public sealed class Phone : IDisposable
    {
        public Phone()
        {
            // Each phone gets a new folder, so stored data never crosses between tests.
            DataFolder = Path.Combine(Path.GetTempPath(), "passmate-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
        }

        public string DataFolder { get; private set; }

        /// <summary>Starts the phone (at a deep link when given), types the commands, ends the input, returns all it printed.</summary>
        public string Run(string commands, string deepLink = null)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Phone.dll"));
            if (deepLink != null)
                start.ArgumentList.Add(deepLink);
            // The phone keeps its data under XDG_DATA_HOME; the tests read whisker.db and
            // Phone/tombstone.xml from this folder.
            start.Environment["XDG_DATA_HOME"] = DataFolder;
            using (var process = Process.Start(start))
            {
                // One command per line. Closing the input ends the run, and the phone then prints
                // "the app closed".
                process.StandardInput.Write(commands.Replace("; ", "\n").Trim() + "\n");
                process.StandardInput.Close();
                // Both streams are read before waiting, since a full pipe would block the child
                // and the wait would never end.
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                // A hung phone is killed after 60 s, and its output up to that point is returned.
                if (!process.WaitForExit(60000))
                    process.Kill(true);
                return output.Result + errors.Result;
            }
        }

        /// <summary>The last screen printed: the one after the last command.</summary>
        public static string Last(string output)
        {
            var screens = output.Split("=== ");
            return "=== " + screens[screens.Length - 1];
        }

        public void Dispose()
        {
            Directory.Delete(DataFolder, true);
        }
    }
}
