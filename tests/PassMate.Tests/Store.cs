using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace PassMate.Tests
{
    /// <summary>Gives the in-process tests an isolated store of their own, and runs the tests that use it one at a time.</summary>
    [CollectionDefinition(Name)]
    public class Store
    {
        public const string Name = "store";

        /// <summary>
        /// Runs once on assembly load, before any test, so the variable is set before anything
        /// reads it.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnDataFolder()
        {
            // A new GUID per run keeps runs from sharing data.
            var folder = Path.Combine(Path.GetTempPath(), "passmate-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }
    }
}
