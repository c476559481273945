using System;
using System.IO;
using ProjectProphet.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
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

        /// <summary>
        /// Starts the plugin on the first call; every call then loads a blank scene, so each test begins with only what
        /// was kept across scenes.
        /// </summary>
        public static void Start()
        {
            if (!started)
                Boot();
            SceneHelper.CurrentScene = null;
            SceneManager.LoadScene("Blank");
        }

        private static void Boot()
        {
            started = true;
            SceneManager.Register("Blank", 99, null);
            Host.Prepare(Folder);
            GameObject prefs = new GameObject("PrefsManager");
            prefs.AddComponent<PrefsManager>();
            UnityEngine.Object.DontDestroyOnLoad(prefs);
            Host.StartPlugin();
        }
    }
}
