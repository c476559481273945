/*
 * Harmony patches that hook the game's menus, scene loads and save system into the mod. Scene
 * loads are dispatched by build index, scene name and parsed level number to stage addons,
 * early-access checks or the Damned popup, with most routes taken only when gabeOn is set.
 * Selecting save slot 10 switches that mode on, and the save slot menu gains an extra row for that
 * slot when its data exists. File reads are replaced so the deserialiser also accepts
 * ProphetProgress. GetSlot probes any slot by swapping GameProgressSaver.currentSlot around the
 * read.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ProjectProphet.StageAddons;

namespace ProjectProphet.Patching
{
    public class UniversalPatches
    {
        private const string earlyAccessScene1 = "005a4f2ce549277458596ee0f0d6e88c";
        private const string earlyAccessScene2 = "1f290c2101e628540bf9c6d1d2140750";
        private const string construct = "7b3cb6a0a342eb54dafe5552d4820eeb";

        [HarmonyPatch(typeof(OptionsMenuToManager), "Start")]
        [HarmonyPostfix]
        private static void ProphetMainMenu(OptionsMenuToManager __instance)
        {
            bool didPopup = ProjectProphet.DidPopup.Value;
            // The popup is instantiated on each menu start until DidPopup is set; clicking its
            // button calls ToggleOffPopup.
            if (!didPopup)
            {
                var button = Utils.LoadAndInstantiateStage("00").GetComponentInChildren<Button>(true);
                button.onClick.AddListener(() => ProjectProphet.ToggleOffPopup());
            }
        }

        [HarmonyPatch(typeof(SceneHelper), nameof(SceneHelper.OnSceneLoaded))]
        [HarmonyPostfix]
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            string currentScene = SceneHelper.CurrentScene;
            var isCurrentSceneBlank = string.IsNullOrEmpty(currentScene);
            // On build index 0, the stored selectedSaveSlot pref decides the mode. A stored 10
            // turns gabeOn on, and any other value leaves the mode as it is.
            if(scene.buildIndex == 0)
            {
                var slot = MonoSingleton<PrefsManager>.Instance.GetInt("selectedSaveSlot", 0);
                if (slot == GabrielSlotNumber)
                    ProjectProphet.SwitchGabe(true);
            }
            else if (!isCurrentSceneBlank && currentScene == "ProjectProphet.Scenes.End")
            {
                GEA.FinalizeEarlyAccess();
            }
            else
            {
                if (ProjectProphet.gabeOn)
                {
                    switch(scene.name)
                    {
                        case earlyAccessScene1:
                            GEA.EAAssurance();
                            break;
                        case earlyAccessScene2:
                            GEA.EAAssurance();
                            break;
                        case construct:
                            GConstruct.PlayTestamentMusic();
                            break;
                    }
                    // When gabeOn is set, any scene whose name contains Tutorial is calibrated and
                    // returns early, skipping the level dispatch below.
                    if (!isCurrentSceneBlank && currentScene.Contains("Tutorial"))
                    {
                        GTutorial.CalibrateTutorial();
                        return;
                    }
                }
                if (isCurrentSceneBlank)
                    return;

                if (currentScene == "CreditsMuseum2")
                {
                    GMuseum.RollCredits();
                }
                else if (Utils.CastLevelNameToInt(currentScene, out int levelNum))
                {
                    // A registered addon runs only when its gabe flag equals the current mode. An
                    // addon built with the one-argument StageAddon constructor has gabe true, so
                    // it runs only when gabeOn is set.
                    if (MetaDatabase.levelNumberToAddon.TryGetValue(levelNum, out var addon))
                    {
                        if(addon.gabe == ProjectProphet.gabeOn)
                            addon.RunAddon();
                    }
                    else if (levelNum >= levelCeil && ProjectProphet.gabeOn)
                    {
                        // Unregistered levels from levelCeil upward are handled only when gabeOn
                        // is set. Level 11 gets EAAssurance, and a level that parses to 12, for
                        // example, brings up the Damned popup.
                        if (levelNum == levelCeil)
                            GEA.EAAssurance();
                        else
                            Damned.ShowPopup();
                    }
                }
                else if (ProjectProphet.gabeOn)
                {
                    switch(currentScene)
                    {
                        case "Level 0-S":
                            G0S.SomethingWicked();
                            break;
                    }
                }
            }
        }

        public const int GabrielSlotNumber = 10;
        [HarmonyPatch(typeof(GameProgressSaver), "SetSlot")]
        [HarmonyPostfix]
        private static void GabeSlotChecker(int slot)
        {
            // Every slot change re-evaluates the mode, so leaving slot 10 turns it off.
            ProjectProphet.SwitchGabe(slot == GabrielSlotNumber);
        }

        [HarmonyPatch(typeof(GameProgressSaver), "ReadFile")]
        [HarmonyPrefix]
        private static bool ReadFileAllowingProphetProgress(string path, ref object __result)
        {
            // Replaces the game's ReadFile: returning false always skips the original. A missing
            // file leaves __result as it was passed in, and an empty file throws.
            GameProgressSaver.PrepareFs();
            if (!File.Exists(path))
            {
                return false;
            }
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                if (fileStream.Length == 0L)
                {
                    throw new Exception("Stream Length 0");
                }
                // The allow list holds the game's save data types plus ProphetProgress.
                __result = (new BinaryFormatter
                {
                    Binder = new RestrictedSerializationBinder
                    {
                        AllowedTypes =
						{
							typeof(RankData),
							typeof(CyberRankData),
							typeof(RankScoreData),
							typeof(GameProgressData),
							typeof(GameProgressMoneyAndGear),
                            typeof(ProphetProgress)
						}
                    }
                }).Deserialize(fileStream);
            }
            return false;
        }

        private const int levelCeil = 11;

        [HarmonyPatch(typeof(SaveSlotMenu), "OnEnable")]
        [HarmonyPostfix]
        private static void GabeSlotMaker(SaveSlotMenu __instance)
        {
            // The extra row appears only when slot 10 has data. The six-row check keeps later
            // OnEnable calls from appending it again once the array has reached that length.
            if (!GetSlot(GabrielSlotNumber).exists)
                return;
            if (__instance.slots.Length == 6) return;
            SlotRowPanel newSlot = UnityEngine.Object.Instantiate(__instance.templateRow, __instance.templateRow.transform.parent);
            newSlot.slotIndex = GabrielSlotNumber;
            newSlot.gameObject.SetActive(true);
            __instance.UpdateSlotState(newSlot, GetSlot(GabrielSlotNumber));
            // The handlers read newSlot.slotIndex at click time, and it was set to 10 above.
            newSlot.selectButton.onClick.AddListener(delegate ()
            {
                __instance.SelectSlot(newSlot.slotIndex);
            });
            newSlot.deleteButton.onClick.AddListener(delegate ()
            {
                __instance.ClearSlot(newSlot.slotIndex);
            });
            newSlot.slotNumberLabel.color = Color.yellow;
            newSlot.slotNumberLabel.text = "Slot M";
            var slots = new System.Collections.Generic.List<SlotRowPanel>();
            slots.AddRange(__instance.slots);
            slots.Add(newSlot);
            __instance.slots = slots.ToArray();
        }

        /// <summary>
        /// Returns data about a slot
        /// </summary>
        public static SaveSlotMenu.SlotData GetSlot(int slot)
        {
            // SavePath and the ReadFile call both run while currentSlot points at the requested
            // slot. The finally block restores the previous slot even if reading throws.
            int before = GameProgressSaver.currentSlot;
            GameProgressSaver.currentSlot = slot;
            try
            {
                string savePath = GameProgressSaver.SavePath;
                SaveSlotMenu.SlotData slotData = null;
                // A slot counts as present only if its directory exists and its general progress
                // file reads as GameProgressMoneyAndGear. That read goes through the ReadFile
                // prefix above while it is patched.
                if (!Directory.Exists(savePath))
                {
                    slotData = null;
                }
                else if (!(GameProgressSaver.ReadFile(GameProgressSaver.generalProgressPath) is GameProgressMoneyAndGear))
                {
                    slotData = null;
                }
                else
                {
                    slotData = GameProgressSaver.GetDirectorySlotData(savePath);
                }
                // Callers never receive null; a slot without data comes back with exists set to
                // false.
                if (slotData == null) slotData = new SaveSlotMenu.SlotData() { exists = false };
                return slotData;
            }
            finally
            {
                GameProgressSaver.currentSlot = before;
            }
        }
    }
}
