/*
 * Shared helpers: bundle and folder names, prefixed logging, stage loading from the core bundle,
 * and reading and writing the mod's progress file in the current save slot. It also parses level
 * names and lowers the player's health without killing. Stage loading needs
 * MetaDatabase.coreBundle to be loaded. Save reads and writes follow GameProgressSaver's current
 * slot.
 */
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ProjectProphet
{
    public static class Utils
    {
        /// <summary>
        /// The folder inside the core bundle that its prefabs sit under.
        /// </summary>
        public const string BundleProjectPath = "Assets/ProjectProphet";

        public const string CoreBundleName = "projectprophet.bundle";

        private const string ProgressFileName = "prophet.progress";

        /// <summary>
        /// This is worked out on each read from the folder of the executing assembly.
        /// </summary>
        public static string PackedPath => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Packed");

        public static void Log(string message)
        {
            Debug.Log("[Project Prophet] " + message);
        }

        public static GameObject LoadAndInstantiateStage(string name)
        {
            // For example, the name "02" loads Assets/ProjectProphet/Stages/02.prefab.
            GameObject stage = MetaDatabase.coreBundle.LoadAsset<GameObject>(BundleProjectPath + "/Stages/" + name + ".prefab");
            return Object.Instantiate(stage);
        }

        public static void SetAssRefField(AssetReference reference, Traverse field)
        {
            field.SetValue(reference);
        }

        /// <summary>
        /// "Level X-Y" with digits gives X*10+Y; anything else is false.
        /// </summary>
        public static bool CastLevelNameToInt(string levelName, out int levelNumber)
        {
            levelNumber = 0;
            // A null name is matched as an empty string, so it fails the pattern.
            Match match = Regex.Match(levelName ?? "", @"^Level (\d+)-(\d+)$");
            if (!match.Success)
                return false;
            // For example, "Level 0-2" gives 0*10+2 = 2, and "Level 4-3" gives 43.
            levelNumber = int.Parse(match.Groups[1].Value) * 10 + int.Parse(match.Groups[2].Value);
            return true;
        }

        public static ProphetProgress ReadSaveSlot()
        {
            // A missing file gives null from ReadFile; that, or any object that is not a
            // ProphetProgress, falls back to a new empty progress.
            return GameProgressSaver.ReadFile(Path.Combine(GameProgressSaver.SavePath, ProgressFileName)) as ProphetProgress ?? new ProphetProgress();
        }

        public static void WriteSaveSlot(ProphetProgress progress)
        {
            GameProgressSaver.WriteFile(Path.Combine(GameProgressSaver.SavePath, ProgressFileName), progress);
        }

        public static void HurtButDontKill(int damage)
        {
            NewMovement player = MonoSingleton<NewMovement>.Instance;
            // The result never drops below 1; for example, 30 damage at 20 hp leaves 1.
            player.hp = Mathf.Max(player.hp - damage, 1);
        }
    }
}
