/*
 * Plugin entry point. On Awake it binds the popup flag, fills the mod's databases from the core
 * bundle, and keeps one copy of the weapon-charge object alive across scenes. It then applies four
 * Harmony patch classes. Static fields hold the popup entry and the special-mode flag that patches
 * and menus read.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ProjectProphet.Patching;

namespace ProjectProphet
{
    [BepInPlugin(HarmonyId, "Project Prophet", "1.0.0")]
    public class ProjectProphet : BaseUnityPlugin
    {
        public const string HarmonyId = "mellavio_project_prophet";

        public static ConfigEntry<bool> DidPopup;

        /// <summary>
        /// Whether the special mode (save slot 10) is on.
        /// </summary>
        public static bool gabeOn;

        private static Harmony harmony;

        private void Awake()
        {
            DidPopup = Config.Bind("General", "DidPopup", false, "Whether the main menu popup was dismissed");

            // The bundle path is the Packed folder beside the plugin's assembly, followed by the
            // core bundle's file name.
            MetaDatabase.InitWeps(Path.Combine(Utils.PackedPath, Utils.CoreBundleName));
            MetaDatabase.InitStageAddons();
            MetaDatabase.InitStyleKVPs();

            // The new weapons' meters live on one object kept across scenes.
            DontDestroyOnLoad(Instantiate(MetaDatabase.resources.newWeaponCharges));

            // The databases are filled first, so patched methods such as the style HUD's Start
            // find their tables ready.
            harmony = new Harmony(HarmonyId);
            harmony.PatchAll(typeof(UniversalPatches));
            harmony.PatchAll(typeof(TerminalPatches));
            harmony.PatchAll(typeof(PropPatches));
            harmony.PatchAll(typeof(ChargePatches));
            Utils.Log("Started");
        }

        public static void SwitchGabe(bool on)
        {
            gabeOn = on;
            // Turning the mode off also calls Damned.Disable; turning it on only sets the flag.
            if (!on)
                Damned.Disable();
        }

        public static void ToggleOffPopup()
        {
            // Setting Value writes the config file straight away, so the dismissal outlasts a
            // restart.
            DidPopup.Value = true;
        }
    }
}
