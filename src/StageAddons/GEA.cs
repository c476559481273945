using BepInEx;
using HarmonyLib;
using ProjectProphet.Patching;
using System.Collections.Generic;
using ULTRAKILL.Cheats;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ProjectProphet.StageAddons
{
    public static class GEA
    {
        public static void EAAssurance()
        {
            // The end scene loads when the first room's door opens, or at once where the stage has
            // no such door.
            DoorLoader();
        }

        public static void DoorLoader()
        {
            try
            {
                // Any missing object in this chain throws, so stages without this door load the
                // end scene directly.
                GameObject.Find("FirstRoom").transform.Find("Room").Find("FinalDoor").GetComponent<FinalDoor>().doors[0].onFullyOpened.AddListener(() => LoadEarlyAccess());
            }
            catch
            {
                LoadEarlyAccess();
            }
        }

        public static void LoadEarlyAccess()
        {
            // A coroutine is needed so the load can wait whole frames; ThreadingHelper supplies
            // the MonoBehaviour that runs it.
            ThreadingHelper.Instance.StartCoroutine(WaitAndLoad());
        }

        private static System.Collections.IEnumerator WaitAndLoad()
        {
            // Waits until no scene is pending.
            while (!string.IsNullOrEmpty(SceneHelper.PendingScene))
                yield return new WaitForEndOfFrame();

            // Tries the end scene, and falls back to the main menu if it is invalid.
            try
            {
                // If this throws, the fallback below goes straight to the main menu through
                // SceneManager.
                SceneHelper.LoadScene("ProjectProphet.Scenes.End", false);
            }
            catch
            {
                SceneManager.LoadScene("Main Menu");
            }
        }
        public static void FinalizeEarlyAccess()
        {
            // Adds to the existing onClick listeners rather than replacing them.
            GameObject.Find("Quit Mission").GetComponent<Button>().onClick.AddListener(() => SceneHelper.LoadScene("Main Menu"));
        }
    }
}
