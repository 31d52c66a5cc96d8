using System;
using System.IO;
using Xunit;

// Harmony's hooks and the plugin's settings are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ItemDockFix.Tests
{
    // The example host run in a folder of its own, with an optional config file, keeping what
    // is logged.
    public sealed class Session : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "itemdockfix-" + Guid.NewGuid().ToString("N"));
        private readonly string oldFolder = Directory.GetCurrentDirectory();
        private readonly TextWriter oldOut = Console.Out;
        private readonly StringWriter output = new StringWriter();

        public Session(string config = null)
        {
            string configFolder = Path.Combine(folder, "BepInEx", "config");
            Directory.CreateDirectory(configFolder);
            if (config != null)
            {
                File.WriteAllText(Path.Combine(configFolder, PluginInfo.Guid + ".cfg"), config);
            }
            Directory.SetCurrentDirectory(folder);
            Console.SetOut(output);
            // The page outlives a plugin's unload; each test starts where a fresh game would.
            DockLayout.CurrentPage = 0;
            Host = new Host();
        }

        public Host Host { get; }
        public MinimapUIController Ui => Host.Minimap;
        public string Log => output.ToString();

        public void Run(params string[] commands)
        {
            foreach (string command in commands)
            {
                Host.Execute(command);
            }
        }

        public void Dispose()
        {
            Host.Unload();
            Console.SetOut(oldOut);
            Directory.SetCurrentDirectory(oldFolder);
            Directory.Delete(folder, true);
        }
    }
}
