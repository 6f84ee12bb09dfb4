using System;
using System.IO;
using System.Linq;
using Example;

namespace Tests
{
    /// <summary>Plays an actions script through the example host, as a player would, and returns what it printed.</summary>
    public static class Play
    {
        public static string NewDataDir() => Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));

        public static string Run(string actions, string dataDir = null)
        {
            var output = new StringWriter();
            Host.Run(new StringReader(actions), output, dataDir ?? NewDataDir());
            return output.ToString();
        }

        /// <summary>The line printed right after each echo of this action.</summary>
        public static string[] After(string output, string action)
        {
            string[] lines = output.Split('\n');
            return lines.Select((line, i) => (line, i)).Where(l => l.line == "> " + action && l.i + 1 < lines.Length).Select(l => lines[l.i + 1]).ToArray();
        }

        public static int Count(string output, string text) => output.Split('\n').Count(l => l.Contains(text));
    }
}
