/*
 * Shows a popup that pauses the player and audio and offers Continue or Quit. Continue restores
 * play and calls Enable, and Quit leaves the mission. While the mode is enabled, a persistent icon
 * is shown and two Harmony prefixes block progress file writes and mark the final rank as cheated;
 * Disable removes both. The _damned flag keeps the popup from appearing again once the mode is on.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ProjectProphet.Patching
{
    public static class Damned
    {
        private static GameObject icon;

        private static bool _damned;
        public static bool IsDamned => _damned;

        public static void ShowPopup()
        {
            if (_damned)
                return;

            GameObject instantiatedAsset = Utils.LoadAndInstantiateStage("damned");
            var popup = instantiatedAsset.transform.GetChild(0).GetChild(1);

            popup.Find("Quit").GetComponent<Button>().onClick.AddListener(EndPopup);
            popup.Find("Continue").GetComponent<Button>().onClick.AddListener(ContinuePopup);

            // Player and audio are stopped until a choice is made on the popup; the cursor is
            // freed so its buttons can be clicked.
            MonoSingleton<NewMovement>.Instance.gameObject.SetActive(false);
            AudioListener.pause = true;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private static void ContinuePopup()
        {
            AudioListener.pause = false;
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            // Pops the "console" game state and hides the console container before the player
            // object is reactivated.
            GameStateManager.Instance.PopState("console");
            MonoSingleton<GameConsole.Console>.Instance.consoleContainer.SetActive(false);
            MonoSingleton<NewMovement>.Instance.gameObject.SetActive(true);
            Enable();
        }

        private static void EndPopup()
        {
            AudioListener.pause = false;
            MonoSingleton<OptionsManager>.Instance.QuitMission();
        }

        public static void Enable()
        {
            _damned = true;
            icon = Utils.LoadAndInstantiateStage("severance");
            UnityEngine.Object.DontDestroyOnLoad(icon);
            // Disable unpatches through this instance, and its _damned check means it only
            // proceeds after Enable has set that flag.
            _harmony = new Harmony("mellavio_project_prophet-damned");
            _harmony.PatchAll(typeof(Damned));
        }

        public static void Disable()
        {
            if (!_damned)
                return;
            _damned = false;
            if(icon)
                UnityEngine.Object.Destroy(icon);
            _harmony.UnpatchSelf();
        }


        [HarmonyPatch(typeof(GameProgressSaver), nameof(GameProgressSaver.WriteFile))]
        [HarmonyPrefix]
        public static bool NoMoreFiles()
        {
            // Returning false skips GameProgressSaver.WriteFile entirely, so no progress file is
            // written while the patch is applied.
            return false;
        }

        [HarmonyPatch(typeof(FinalRank), nameof(FinalRank.SetInfo))]
        [HarmonyPrefix]
        public static void MarkCheatsUsed(FinalRank __instance, int restarts, bool damage, bool majorUsed, ref bool cheatsUsed)
        {
            // Forces the rank screen to treat the run as cheated, whatever value the caller
            // passed.
            cheatsUsed = true;
        }

        static Harmony _harmony;
    }
}
