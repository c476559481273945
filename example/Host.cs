using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using ProjectProphet.Behaviours;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ProjectProphet.Example
{
    /// <summary>
    /// The host's part: fills the asset tables, starts the plugin as the loader does, and builds the game's objects.
    /// </summary>
    public static class Host
    {
        public static ProphetResources Resources;

        /// <summary>
        /// Points saves and config files at a folder and fills the resources prefab the plugin loads at start.
        /// </summary>
        public static void Prepare(string folder)
        {
            GameProgressSaver.BaseFolder = Path.Combine(folder, "Saves");
            Paths.ConfigPath = Path.Combine(folder, "config");
            GameObject rs = GameObject.Prefab("ProjectProphet.Resources");
            Resources = rs.AddComponent<ProphetResources>();
            rs.AddComponent<CustomTerminal>().weapons = new CustomTerminalWeapon[0];
            Resources.logo = new Sprite { name = "logo" };
            Resources.testamentMusic = new AudioClip { name = "testament" };
            Resources.mainMenuMusic = new AudioClip { name = "main menu" };
            Resources.crossbow = new[] { new AssetReference("ProjectProphet.Crossbow0") };
            Resources.newWeaponCharges = GameObject.Prefab("NewWeaponCharges");
            Resources.newWeaponCharges.AddComponent<NewWeaponCharges>().crossbow1SChargeSound = GameObject.Prefab("Crossbow1S Charge Sound");
            Addressables.Register("ProjectProphet.Resources", rs);
        }

        /// <summary>
        /// Puts a stage prefab into the core bundle's table under the name the mod asks for.
        /// </summary>
        public static GameObject Stage(string name)
        {
            GameObject stage = GameObject.Prefab(name);
            AssetBundle.Register(Utils.CoreBundleName, Utils.BundleProjectPath + "/Stages/" + name + ".prefab", stage);
            return stage;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// As the loader does: a kept object gets each plugin class of the plugin's assembly.
        /// </summary>
        public static void StartPlugin()
        {
            GameObject manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            Assembly plugin = typeof(ProjectProphet).Assembly;
            foreach (System.Type type in plugin.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                manager.AddComponent(type);
        }

        public static void Step(int frames = 1, float deltaTime = 0.02f)
        {
            for (int i = 0; i < frames; i++)
                Engine.Step(deltaTime);
        }
    }
}
