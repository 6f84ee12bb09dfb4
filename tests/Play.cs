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

        public static int Count(string output, string text) => output.Split('\n').Count(l => l.Contains(text));
    }
}
