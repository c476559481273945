using System;
using System.IO;
using ProjectProphet.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectProphet.Tests
{
    /// <summary>
    /// The plugin, started once for the whole run as the example starts it, with saves and config in a temp folder.
    /// </summary>
    public static class Game
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ProjectProphet.Tests." + Guid.NewGuid().ToString("N"));
        private static bool started;

        public static void Start()
        {
            if (started)
                return;
            started = true;
            Host.Prepare(Folder);
            GameObject prefs = new GameObject("PrefsManager");
            prefs.AddComponent<PrefsManager>();
            UnityEngine.Object.DontDestroyOnLoad(prefs);
            Host.StartPlugin();
        }
    }
}
