/*
 * Exercises the plugin by loading scenes, stepping frames and clicking buttons, then checking
 * scene names, save files, config values and which objects are active. xUnit builds a new
 * FlowTests for every test, so the constructor rebuilds the shared setup each time: it starts the
 * game, stages the "00", "damned" and "severance" objects, registers the main menu and Level 1-2,
 * and resets the save slot. Static state (DidPopup, gabeOn, probeRuns, MetaDatabase entries) is
 * not reset by the constructor. Tests that turn the special mode on or add an addon therefore
 * switch it off or remove it again before returning.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using BepInEx.Configuration;
using ProjectProphet.Behaviours;
using ProjectProphet.Example;
using ProjectProphet.Patching;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace ProjectProphet.Tests
{
    /// <summary>
    /// Scene flow, slot M, saved progress, hard mode and the main-menu popup, through the plugin's hooks.
    /// </summary>
    public class FlowTests
    {
        /// <summary>
        /// Scene the plugin is expected to move to from the two hash-named scenes and after the
        /// first room's door opens; it is registered only inside the test that uses it.
        /// </summary>
        private const string End = "ProjectProphet.Scenes.End";
        /// <summary>
        /// Static because the addon calls Probe through reflection as a static method; tests must
        /// zero it before counting.
        /// </summary>
        private static int probeRuns;

        /// <summary>
        /// Child order matters here: "Back" is added before "Popup", so the hard-mode tests reach
        /// the choices with GetChild(0).GetChild(1) (Canvas, then Popup).
        /// </summary>
        public FlowTests()
        {
            Game.Start();
            GameObject popup = Host.Stage("00");
            Host.Child(popup, "OK").AddComponent<Button>();
            GameObject damned = Host.Stage("damned");
            GameObject canvas = Host.Child(damned, "Canvas");
            Host.Child(canvas, "Back");
            GameObject choices = Host.Child(canvas, "Popup");
            Host.Child(choices, "Quit").AddComponent<Button>();
            Host.Child(choices, "Continue").AddComponent<Button>();
            Host.Stage("severance");
            // Loading "Main Menu" builds an object with OptionsMenuToManager, which is what the
            // popup test expects to trigger the "00" popup.
            SceneManager.Register("Main Menu", 1, () => new GameObject("Main Menu (1)").AddComponent<OptionsMenuToManager>());
            // Level 1-2 gets the player, game state, console and options objects that the
            // hard-mode popup pauses and restores.
            SceneManager.Register("Level 1-2", 11, BuildPlayer);
            // Resets the slot so a test never inherits the slot a previous test switched to.
            GameProgressSaver.currentSlot = 0;
        }

        /// <summary>
        /// Internal static so the NonPublic | Static lookup in the addon test finds it.
        /// </summary>
        internal static void Probe() => probeRuns++;

        private static void BuildPlayer()
        {
            new GameObject("Player").AddComponent<NewMovement>().rb = new GameObject("Body").AddComponent<Rigidbody>();
            // Seeds one "console" entry so the Continue test can check the list is emptied.
            new GameObject("Game State").AddComponent<GameStateManager>().states.Add("console");
            new GameObject("Console").AddComponent<GameConsole.Console>().consoleContainer = new GameObject("Container");
            new GameObject("Options").AddComponent<OptionsManager>();
        }

        [Fact]
        public void MainMenuPopupShowsUntilDismissedAndTheChoiceOutlastsARestart()
        {
            // Forces the popup to be due, since DidPopup is static and other tests set it true.
            ProjectProphet.DidPopup.Value = false;
            SceneHelper.LoadScene("Main Menu");
            // The popup is only checked after a step, not right after the load.
            Host.Step();
            GameObject popup = GameObject.Find("00(Clone)");
            Assert.True(popup);

            // Dismissing sets DidPopup, so the second menu load must show no popup.
            popup.GetComponentInChildren<Button>().onClick.Invoke();
            Assert.True(ProjectProphet.DidPopup.Value);
            SceneHelper.LoadScene("Main Menu");
            Host.Step();
            Assert.False(GameObject.Find("00(Clone)"));

            // A fresh ConfigFile with saveOnInit false reads the file from disk, proving the
            // choice was written out and not only held in memory.
            string path = UnityEngine.Object.FindObjectOfType<ProjectProphet>().Config.ConfigFilePath;
            Assert.True(new ConfigFile(path, false).Bind("General", "DidPopup", false, "").Value);
        }

        [Fact]
        public void FirstSceneTurnsTheSpecialModeOnForAStoredSlotTen()
        {
            SceneManager.Register("Intro", 0, null);
            // Mode is switched off before each load so the assertion reflects only what loading
            // the first scene did.
            ProjectProphet.SwitchGabe(false);
            PrefsManager.Instance.SetInt("selectedSaveSlot", 10);
            SceneHelper.LoadScene("Intro");
            Assert.True(ProjectProphet.gabeOn);

            ProjectProphet.SwitchGabe(false);
            PrefsManager.Instance.SetInt("selectedSaveSlot", 2);
            SceneHelper.LoadScene("Intro");
            Assert.False(ProjectProphet.gabeOn);
        }

        [Fact]
        public void SaveSlotMenuGetsOneSlotMRowForAnExistingSlotTen()
        {
            // The menu starts inactive so the template and slot array are set before its
            // activation runs.
            GameObject menuObject = new GameObject("Save Slots");
            menuObject.SetActive(false);
            SaveSlotMenu menu = menuObject.AddComponent<SaveSlotMenu>();
            GameObject template = Host.Child(menuObject, "Template");
            template.SetActive(false);
            menu.templateRow = template.AddComponent<SlotRowPanel>();
            menu.templateRow.selectButton = Host.Child(template, "Select").AddComponent<Button>();
            menu.templateRow.deleteButton = Host.Child(template, "Delete").AddComponent<Button>();
            menu.templateRow.slotNumberLabel = Host.Child(template, "Label").AddComponent<TextMeshProUGUI>();
            menu.slots = new SlotRowPanel[5];

            // With no slot 10 file the five rows are left as they are.
            menuObject.SetActive(true);
            Assert.Equal(5, menu.slots.Length);

            menuObject.SetActive(false);
            GameProgressSaver.currentSlot = 10;
            // Writes a slot 10 general progress file, then restores slot 0, so only the file's
            // existence can cause the extra row.
            GameProgressSaver.WriteFile(GameProgressSaver.generalProgressPath, new GameProgressMoneyAndGear());
            GameProgressSaver.currentSlot = 0;
            menuObject.SetActive(true);
            menuObject.SetActive(false);
            // Activating twice more still gives six rows, so a slot M row is added once, and
            // building it leaves the current slot at 0.
            menuObject.SetActive(true);
            Assert.Equal(6, menu.slots.Length);
            Assert.Equal(0, GameProgressSaver.currentSlot);

            SlotRowPanel row = menu.slots[5];
            Assert.Equal(10, row.slotIndex);
            Assert.True(row.gameObject.activeSelf);
            Assert.Equal("Slot M", row.slotNumberLabel.text);
            Assert.Equal(Color.yellow, row.slotNumberLabel.color);

            // Selecting the row both moves to slot 10 and turns the special mode on.
            row.selectButton.onClick.Invoke();
            Assert.Equal(10, GameProgressSaver.currentSlot);
            Assert.True(ProjectProphet.gabeOn);
            // Moves off slot 10 before deleting it; GetSlot(10).exists then shows the files are
            // gone.
            GameProgressSaver.SetSlot(0);
            row.deleteButton.onClick.Invoke();
            Assert.False(UniversalPatches.GetSlot(10).exists);
        }

        [Fact]
        public void SaveReadingReadsTheAllowedTypesAndRefusesOthers()
        {
            GameProgressSaver.currentSlot = 3;
            string folder = GameProgressSaver.SavePath;
            // A missing file yields null rather than an exception.
            Assert.Null(GameProgressSaver.ReadFile(Path.Combine(folder, "missing")));

            string empty = Path.Combine(folder, "empty");
            File.WriteAllBytes(empty, new byte[0]);
            // A zero-length file throws a plain Exception whose message is "Stream Length 0".
            Assert.Equal("Stream Length 0", Assert.Throws<Exception>(() => GameProgressSaver.ReadFile(empty)).Message);

            string progress = Path.Combine(folder, "progress");
            GameProgressSaver.WriteFile(progress, new ProphetProgress { wrathSwitch2 = true });
            Assert.True(((ProphetProgress)GameProgressSaver.ReadFile(progress)).wrathSwitch2);

            string foreign = Path.Combine(folder, "foreign");
            // System.Version serializes fine, but reading it back throws SerializationException,
            // so the reader accepts only certain types.
            GameProgressSaver.WriteFile(foreign, new Version(1, 2));
            Assert.Throws<SerializationException>(() => GameProgressSaver.ReadFile(foreign));
        }

        [Fact]
        public void ProgressSwitchesAreKeptPerSlotAndSwapTheWrathObjects()
        {
            GameProgressSaver.currentSlot = 4;
            // Read-modify-write on slot 4: switch1 from the first write and switch3 from the
            // second both survive, and switch2 stays false.
            Utils.WriteSaveSlot(new ProphetProgress { wrathSwitch1 = true });
            ProphetProgress progress = Utils.ReadSaveSlot();
            progress.wrathSwitch3 = true;
            Utils.WriteSaveSlot(progress);
            ProphetProgress reread = Utils.ReadSaveSlot();
            Assert.True(reread.wrathSwitch1 && reread.wrathSwitch3 && !reread.wrathSwitch2);

            WrathQuestChecker[] checkers = new WrathQuestChecker[3];
            for (int i = 0; i < 3; i++)
            {
                checkers[i] = new GameObject("Checker").AddComponent<WrathQuestChecker>();
                // Origins 51, 52 and 53 pair with switches 1, 2 and 3; each off object starts
                // inactive.
                checkers[i].levelOrigin = 51 + i;
                checkers[i].levelOnObject = new GameObject("On");
                checkers[i].levelOffObject = new GameObject("Off");
                checkers[i].levelOffObject.SetActive(false);
            }
            Host.Step();
            // Switches 1 and 3 are set, so checkers for 51 and 53 show their off object and hide
            // the on one, while 52 (switch 2 unset) keeps the on object.
            Assert.True(checkers[0].levelOffObject.activeSelf && !checkers[0].levelOnObject.activeSelf);
            Assert.True(!checkers[1].levelOffObject.activeSelf && checkers[1].levelOnObject.activeSelf);
            Assert.True(checkers[2].levelOffObject.activeSelf && !checkers[2].levelOnObject.activeSelf);

            GameProgressSaver.currentSlot = 5;
            // Slot 5 has no record, so switch1 reads false: progress is per slot.
            Assert.False(Utils.ReadSaveSlot().wrathSwitch1);
        }

        [Fact]
        public void NumberedLevelRunsItsAddonOnlyInItsModeAndNeverWithoutACurrentScene()
        {
            // An addon for level 99 whose method is Probe, placed in the level-to-addon table;
            // "Level 9-9" is registered at build index 40.
            StageAddon probe = new StageAddon(99);
            probe.SetMethodInfo(typeof(FlowTests).GetMethod(nameof(Probe), BindingFlags.Static | BindingFlags.NonPublic));
            MetaDatabase.levelNumberToAddon[99] = probe;
            SceneManager.Register("Level 9-9", 40, null);
            probeRuns = 0;
            try
            {
                ProjectProphet.SwitchGabe(true);
                SceneHelper.LoadScene("Level 9-9");
                // Mode on: the addon runs once.
                Assert.Equal(1, probeRuns);
                ProjectProphet.SwitchGabe(false);
                SceneHelper.LoadScene("Level 9-9");
                // Mode off: the count stays at 1.
                Assert.Equal(1, probeRuns);
                ProjectProphet.SwitchGabe(true);
                // With no current scene, a direct SceneManager load does not run the addon even
                // with the mode on.
                SceneHelper.CurrentScene = null;
                SceneManager.LoadScene("Level 9-9");
                Assert.Equal(1, probeRuns);
            }
            finally
            {
                // Removes the table entry and turns the mode off so later tests are unaffected.
                MetaDatabase.levelNumberToAddon.Remove(99);
                ProjectProphet.SwitchGabe(false);
            }
        }

        [Fact]
        public void EarlyAccessScenesLoadTheEndWhoseQuitGoesToTheMainMenu()
        {
            Door door = null;
            // The builder stores the door in a captured local so the test can open it after the
            // scene is built.
            SceneManager.Register("Level 1-1", 10, () =>
            {
                GameObject room = Host.Child(new GameObject("FirstRoom"), "Room");
                door = Host.Child(room, "Door").AddComponent<Door>();
                Host.Child(room, "FinalDoor").AddComponent<FinalDoor>().doors = new[] { door };
            });
            // The end scene only holds the "Quit Mission" button the test clicks.
            SceneManager.Register(End, 60, () => new GameObject("Quit Mission").AddComponent<Button>());
            SceneManager.Register("005a4f2ce549277458596ee0f0d6e88c", 20, null);
            SceneManager.Register("1f290c2101e628540bf9c6d1d2140750", 21, null);
            ProjectProphet.SwitchGabe(true);
            // DidPopup is set so the main menu popup does not appear when Quit returns there.
            ProjectProphet.DidPopup.Value = true;

            foreach (string scene in new[] { "005a4f2ce549277458596ee0f0d6e88c", "1f290c2101e628540bf9c6d1d2140750" })
            {
                // Each scene stays current until one step has run, then the plugin moves to End.
                SceneHelper.LoadScene(scene);
                Assert.Equal(scene, SceneHelper.CurrentScene);
                Host.Step();
                Assert.Equal(End, SceneHelper.CurrentScene);
            }
            GameObject.Find("Quit Mission").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Main Menu", SceneHelper.CurrentScene);

            // With the first room's door in the stage, the end waits for the door to open.
            SceneHelper.LoadScene("Level 1-1");
            // Three steps pass without leaving Level 1-1; only the door's onFullyOpened moves to
            // End, with no extra step needed.
            Host.Step(3);
            Assert.Equal("Level 1-1", SceneHelper.CurrentScene);
            door.onFullyOpened.Invoke();
            Assert.Equal(End, SceneHelper.CurrentScene);
            Host.Step();
            ProjectProphet.SwitchGabe(false);
        }

        [Fact]
        public void HardModeContinueBlocksWritesAndMarksRanksUntilTheSpecialModeEnds()
        {
            ProjectProphet.SwitchGabe(true);
            // Loading Level 1-2 with the mode on shows the damned popup: player hidden, audio
            // paused, cursor free and visible.
            SceneHelper.LoadScene("Level 1-2");
            Assert.False(NewMovement.Instance.gameObject.activeSelf);
            Assert.True(AudioListener.pause);
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));

            Transform popup = GameObject.Find("damned(Clone)").transform.GetChild(0).GetChild(1);
            // Continue marks the player damned and undoes the pause, locks and hides the cursor,
            // clears the game states and hides the console.
            popup.Find("Continue").GetComponent<Button>().onClick.Invoke();
            Assert.True(Damned.IsDamned);
            Assert.True(NewMovement.Instance.gameObject.activeSelf);
            Assert.False(AudioListener.pause);
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
            Assert.Empty(GameStateManager.Instance.states);
            Assert.False(GameConsole.Console.Instance.consoleContainer.activeSelf);

            // Once damned, the next load shows severance instead of the popup.
            SceneHelper.LoadScene("Level 1-2");
            Assert.False(GameObject.Find("damned(Clone)"));
            Assert.True(GameObject.Find("severance(Clone)"));
            GameProgressSaver.currentSlot = 6;
            Utils.WriteSaveSlot(new ProphetProgress { wrathSwitch1 = true });
            // While damned, slot writes are dropped, so switch1 reads back false.
            Assert.False(Utils.ReadSaveSlot().wrathSwitch1);
            FinalRank rank = new GameObject("Rank").AddComponent<FinalRank>();
            // While damned, every rank is marked cheated.
            rank.SetInfo(0, false, false, false);
            Assert.True(rank.cheated);

            ProjectProphet.SwitchGabe(false);
            // Turning the mode off and stepping ends the damned state, removes severance, lets
            // writes persist and leaves ranks unmarked.
            Host.Step();
            Assert.False(Damned.IsDamned);
            Assert.False(GameObject.Find("severance(Clone)"));
            Utils.WriteSaveSlot(new ProphetProgress { wrathSwitch1 = true });
            Assert.True(Utils.ReadSaveSlot().wrathSwitch1);
            rank.SetInfo(0, false, false, false);
            Assert.False(rank.cheated);
        }

        [Fact]
        public void HardModeQuitLeavesTheMission()
        {
            ProjectProphet.SwitchGabe(true);
            ProjectProphet.DidPopup.Value = true;
            SceneHelper.LoadScene("Level 1-2");
            // Quit is the popup's first choice; it returns to the main menu, unpauses audio and
            // never marks the player damned.
            GameObject.Find("damned(Clone)").transform.GetChild(0).GetChild(1).Find("Quit").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("Main Menu", SceneHelper.CurrentScene);
            Assert.False(AudioListener.pause);
            Assert.False(Damned.IsDamned);
            ProjectProphet.SwitchGabe(false);
        }
    }
}
