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
            // The door listener covers the normal route and the direct load covers the case where
            // the door is never reached; whichever runs second is held off while PendingScene is
            // set.
            DoorLoader();
            LoadEarlyAccess();
        }

        public static void DoorLoader()
        {
            try
            {
                // Any missing object in this chain throws and is swallowed, so stages without this
                // door simply skip the hook.
                GameObject.Find("FirstRoom").transform.Find("Room").Find("FinalDoor").GetComponent<FinalDoor>().doors[0].onFullyOpened.AddListener(() => LoadEarlyAccess());
            }
            catch
            {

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
            // 1. WAIT until no scene is pending
            while (!string.IsNullOrEmpty(SceneHelper.PendingScene))
                yield return new WaitForEndOfFrame();

            // 2. Try to load the scene, fallback to Main Menu if invalid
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
