/*
 * Runs the plugin end to end against the host's tables. It prepares a fresh temporary folder and
 * asset tables, registers two stage prefabs and two scenes, and starts the plugin as the loader
 * would. It then loads the main menu, picks slot 10 and loads Level 0-2, printing what the plugin
 * changed after each step. Prepare must run before StartPlugin, because the plugin's config path
 * is taken from Paths.ConfigPath when the component is constructed.
 */
using System;
using System.IO;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ProjectProphet.Example
{
    /// <summary>
    /// Plays a few moments of the game around the plugin: the main menu, slot 10, and Level 0-2.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // A GUID-named folder keeps each run's saves and config apart from earlier runs; the
            // last line deletes it with everything inside.
            string folder = Path.Combine(Path.GetTempPath(), "ProjectProphet.Example." + Guid.NewGuid().ToString("N"));
            Host.Prepare(folder);

            GameObject popup = Host.Stage("00");
            Host.Child(popup, "OK").AddComponent<UnityEngine.UI.Button>();
            GameObject stage02 = Host.Stage("02");
            Host.Child(stage02, "CrossbowPickup");

            // Each lambda builds the objects the plugin looks for in that scene: an options object
            // for the menu, and in Level 0-2 a revolver pickup with a model child.
            UnityEngine.SceneManagement.SceneManager.Register("Main Menu", 1, () => new GameObject("Main Menu (1)").AddComponent<OptionsMenuToManager>());
            UnityEngine.SceneManagement.SceneManager.Register("Level 0-2", 4, () =>
            {
                GameObject pickup = new GameObject("RevolverPickUp");
                pickup.AddComponent<WeaponPickUp>();
                pickup.AddComponent<Animator>();
                Host.Child(pickup, "Revolver Model");
            });
            // PrefsManager exists before SetSlot is called, so the singleton lookup in SetSlot
            // finds it and records the selected slot.
            new GameObject("PrefsManager").AddComponent<PrefsManager>();
            UnityEngine.Object.DontDestroyOnLoad(PrefsManager.Instance);

            Host.StartPlugin();

            SceneHelper.LoadScene("Main Menu");
            Host.Step();
            // The cast uses Unity's bool conversion of an object, so it prints true only when
            // Instantiate's "(Clone)" copy of stage 00 exists.
            Console.WriteLine("Main menu: popup shown = " + (bool)GameObject.Find("00(Clone)") + ", DidPopup = " + ProjectProphet.DidPopup.Value);

            GameProgressSaver.SetSlot(10);
            Console.WriteLine("Slot 10 selected: special mode = " + ProjectProphet.gabeOn);

            SceneHelper.LoadScene("Level 0-2");
            Host.Step();
            GameObject revolver = GameObject.Find("RevolverPickUp");
            // The pickup's weapon field is private, so Harmony's Traverse reads it by name; the ?.
            // below prints nothing when no reference was set.
            AssetReference weapon = Traverse.Create(revolver.GetComponent<WeaponPickUp>()).Field("weapon").GetValue<AssetReference>();
            Console.WriteLine("Level 0-2: pickup holds " + revolver.transform.GetChild(0).name + ", weapon = " + weapon?.RuntimeKey + ", revolver model gone = " + !revolver.transform.Find("Revolver Model"));

            Directory.Delete(folder, true);
        }
    }
}
