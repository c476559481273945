/*
 * Checks the plugin's per-level edits. Each test gives Host.Stage prefabs their child paths,
 * builds the objects an edit looks for inside a scene builder, loads the level through Level, and
 * asserts what was removed, moved, reconfigured or spawned. At finds or creates slash-separated
 * paths, for both stage prefabs and scene objects. The constructor starts on a blank scene and
 * records the save slot and mode; Dispose puts both back and, when Level wrote a blank progress
 * save, writes one again. Tests prefixed G load in the special mode, those prefixed V in the
 * normal mode, whose switches land in the progress save.
 */
using System;
using System.Linq;
using HarmonyLib;
using ProjectProphet.Example;
using ProjectProphet.StageAddons;
using TMPro;
using ULTRAKILL.Cheats;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace ProjectProphet.Tests
{
    public class StageAddonTests : IDisposable
    {
        /// <summary>
        /// Save slot and mode in effect before the test; V62 changes both.
        /// </summary>
        private readonly int slot;
        private readonly bool gabe;
        /// <summary>
        /// Set once Level writes a blank progress save, so Dispose writes a fresh one and switches
        /// set here don't reach later tests.
        /// </summary>
        private bool wrote;

        public StageAddonTests()
        {
            Game.Start();
            slot = GameProgressSaver.currentSlot;
            gabe = ProjectProphet.gabeOn;
            // Cleared up front because V51 and V62 expect it to flip.
            DisableEnemySpawns.SpawnsDisabled = false;
        }

        public void Dispose()
        {
            GameProgressSaver.SetSlot(slot);
            ProjectProphet.SwitchGabe(gabe);
            if (wrote)
                Utils.WriteSaveSlot(new ProphetProgress());
        }

        [Fact]
        public void G01CreditsRevolverAndLogo()
        {
            // The 01 stage carries a Stage Model child, which ends up under the revolver pickup.
            At(Host.Stage("01"), "Stage Model");
            ObjectActivator[] c2 = null;
            // c2 is filled in when the builder runs during the load; its first activator shows the
            // handle and the second hides it.
            Level("Level 0-1", true, () =>
            {
                GameObject handle = At(new GameObject("Credits List"), "Handle");
                handle.AddComponent<TextMeshProUGUI>();
                Pair("Credits 1");
                c2 = Pair("Credits 2");
                c2[0].events.toActivateObjects = new[] { handle };
                c2[1].events.toDisActivateObjects = new[] { handle };
                At(new GameObject("RevolverPickUp"), "Model").transform.parent.gameObject.AddComponent<BoxCollider>();
                GameObject menu = new GameObject("Canvas");
                menu.AddComponent<OptionsMenuToManager>();
                // Creates all six paths under the menu and returns only the last, the Logo object.
                At(menu, "A", "B", "C", "D/A", "D/B", "D/C/Logo").AddComponent<Image>();
            });

            // After the load, the first activator turns on exactly one line with the edition text,
            // and the pair still hides and shows it.
            GameObject line = Assert.Single(c2[0].events.toActivateObjects);
            Assert.Contains("SPECIAL EDITION", line.GetComponent<TextMeshProUGUI>().text);
            c2[1].Activate();
            Assert.False(line.activeSelf);
            c2[0].Activate();
            Assert.True(line.activeSelf);
            Transform pickup = GameObject.Find("RevolverPickUp").transform;
            // The pickup's collider becomes 2 × 2 × 5.5, its original child is hidden, and the
            // stage model is its second child.
            Assert.Equal(new Vector3(2, 2, 5.5f), pickup.GetComponent<BoxCollider>().size);
            Assert.True(!pickup.GetChild(0).gameObject.activeSelf && pickup.GetChild(1).name == "Stage Model");
            Assert.Same(MetaDatabase.resources.logo, GameObject.Find("Logo").GetComponent<Image>().sprite);
        }

        [Fact]
        public void G02Crossbow()
        {
            At(Host.Stage("02"), "CrossbowPickup");
            WeaponPickUp pickup = null;
            Level("Level 0-2", true, () => pickup = Pickup());

            AssertCrossbow(pickup);
        }

        [Fact]
        public void G03CrossbowRoomsTipsAndLegaBreaker()
        {
            // The CrossbowPickup child is what AssertCrossbow looks for; At returns LegaBreaker,
            // the last path.
            At(Host.Stage("03"), "CrossbowPickup", "LegaBreaker");
            WeaponPickUp pickup = null;
            GameObject boss = null;
            HudMessage smoke = null, stake = null;
            Level("Level 0-3", true, () =>
            {
                pickup = Pickup();
                // Returns NeoBreakable; its parent, Most of the Stuff, gets the GoreZone.
                At(new GameObject("Level"), "7 Nonstuff/Leading Hallway/Afterbreak", "Most of the Stuff/NeoBreakable").transform.parent.gameObject.AddComponent<GoreZone>();
                boss = At(new GameObject("Boss Arena Contents"), "NeoBreakable");
                boss.transform.parent.gameObject.AddComponent<GoreZone>();
                boss.AddComponent<Breakable>();
                boss.AddComponent<BoxCollider>();
                // Extra boss children; after the load only GameObject and the stage's LegaBreaker
                // remain, and GameObject keeps only Cube.
                At(boss, "NeoBreakable (1)", "Plane", "Quad (1)", "GameObject/Cube", "GameObject/Debris");
                smoke = new GameObject("Cube (3)").AddComponent<HudMessage>();
                stake = At(new GameObject("Spot Light"), "Tip").AddComponent<HudMessage>();
            });

            AssertCrossbow(pickup);
            Assert.Null(GameObject.Find("Afterbreak"));
            Assert.Empty(Names(GameObject.Find("Most of the Stuff").transform));
            Assert.Equal(new[] { "GameObject", "LegaBreaker" }, Names(boss.transform));
            Assert.Equal(new[] { "Cube" }, Names(boss.transform.Find("GameObject")));
            Assert.True(boss.GetComponent<Breakable>() == null && boss.GetComponent<BoxCollider>() == null);
            // LegaBreaker is turned to a local yaw of 90°, to three decimals.
            Assert.Equal(90f, boss.transform.Find("LegaBreaker").localEulerAngles.y, 3);
            // The smokestream tip goes in the first message and the stake tip in message2.
            Assert.True(smoke.message.Contains("smokestream") && stake.message2.Contains("ignited stake"));
        }

        [Fact]
        public void G0SBalladAndSlotOne()
        {
            Level("Level 0-S", true, () =>
            {
                GameObject shop = new GameObject("Testament Shop");
                shop.AddComponent<ShopZone>();
                At(shop, "Music").AddComponent<AudioSource>();
                At(shop, "Canvas/Border/Panel/Texts/Title").AddComponent<TextMeshProUGUI>();
                At(shop, "Canvas/Border/Panel/Texts/Body").AddComponent<TextMeshProUGUI>();
                // A revolver in slot 1, which the load must remove from both the slot and the
                // scene.
                new GameObject("GunControl").AddComponent<GunControl>().slot1.Add(new GameObject("Revolver"));
            });
            Host.Step();

            AudioSource music = GameObject.Find("Music").GetComponent<AudioSource>();
            Assert.True(music.isPlaying && music.clip == MetaDatabase.resources.testamentMusic);
            Assert.Equal("BALLAD I", GameObject.Find("Title").GetComponent<TextMeshProUGUI>().text);
            Assert.Null(GameObject.Find("Revolver"));
            Assert.Empty(MonoSingleton<GunControl>.Instance.slot1);
        }

        [Fact]
        public void GConstructShopMusic()
        {
            ShopZone[] shops = null;
            // The scene name is used as given; both shops must end up playing the testament music.
            Level("7b3cb6a0a342eb54dafe5552d4820eeb", true, () => shops = new[] { Shop("Sandbox Shop"), Shop("Garry Shop") });

            Assert.All(shops, s => Assert.True(s.music.isPlaying && s.music.clip == MetaDatabase.resources.testamentMusic));
        }

        [Fact]
        public void GTutorialIntro()
        {
            // An intro kept across loads with its own Page 2 IntroText; the test expects the level
            // load to destroy it.
            GameObject old = new GameObject("Old Intro");
            At(old, "Page 2").AddComponent<IntroText>();
            UnityEngine.Object.DontDestroyOnLoad(old);
            IntroText page = null;
            Level("Tutorial", true, () =>
            {
                GameObject intro = At(new GameObject("Canvas"), "Intro");
                At(intro, "Audio Source").AddComponent<AudioSource>();
                At(intro, "Page 2 NoFade").AddComponent<TextMeshProUGUI>();
                page = At(intro, "Page 2").AddComponent<IntroText>();
                page.gameObject.AddComponent<TextMeshProUGUI>();
            });
            Host.Step();

            // The new Page 2's fullString contains MACHINE ID and equals its displayed text; the
            // no-fade page and the audio clip are replaced as well.
            Assert.True(page.fullString.Contains("MACHINE ID") && page.fullString == page.GetComponent<TextMeshProUGUI>().text);
            Assert.Contains("THE BLOOD DRIPS", GameObject.Find("Page 2 NoFade").GetComponent<TextMeshProUGUI>().text);
            Assert.Same(MetaDatabase.resources.mainMenuMusic, GameObject.Find("Audio Source").GetComponent<AudioSource>().clip);
            Assert.True(old == null);
        }

        [Fact]
        public void GMuseumCredits()
        {
            Host.Stage("m");
            Level("CreditsMuseum2", true, null);

            Assert.NotNull(GameObject.Find("m(Clone)"));
        }

        [Fact]
        public void V51FloodSwitch()
        {
            // Fog is switched on so the test can see the switch turn it off.
            RenderSettings.fog = true;
            GameObject stage = Host.Stage("51");
            At(stage, "EmergencyPower", "Lamp").AddComponent<Light>();
            At(stage, "Switch").AddComponent<ObjectActivator>();
            Level("Level 5-1", false, () =>
            {
                GameObject walls = At(new GameObject("3 - Sentry Entry"), "3 Stuff", "3 Nonstuff/Lights/Light 0", "3 Nonstuff/Walls");
                // Walls 0–21, except that index 6 is named Cube (6); after the load Cube (6) and
                // Wall 21 are gone.
                for (int i = 0; i < 22; i++)
                    At(walls, i == 6 ? "Cube (6)" : "Wall " + i);
                GameObject chamber = new GameObject("4 - Water Processing Chamber");
                At(chamber, "Light").AddComponent<Light>();
                At(chamber, "Grid").AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material("LaserGrid") };
                At(new GameObject("Tunnel Final (1)"), "Tunnel A");
            });

            // ?? moves past each null result, so this is null only if none of the four objects is
            // found.
            Assert.Null(GameObject.Find("EmergencyPower") ?? GameObject.Find("Cube (6)") ?? GameObject.Find("Wall 21") ?? GameObject.Find("Light 0"));
            GameObject.Find("Switch").GetComponent<ObjectActivator>().Activate();
            Assert.True(Utils.ReadSaveSlot().wrathSwitch1 && DisableEnemySpawns.SpawnsDisabled && !RenderSettings.fog);
            // FindObjectsOfTypeAll includes inactive lights, so every light, the stage lamp among
            // them, must reach 0.
            Assert.All(Resources.FindObjectsOfTypeAll<Light>(), l => Assert.Equal(0f, l.intensity));
            Assert.Null(GameObject.Find("Grid"));
            // Loading another scene turns enemy spawns back on.
            Level("Blank", false, null);
            Assert.False(DisableEnemySpawns.SpawnsDisabled);
        }

        [Fact]
        public void V52LighthouseSwitch()
        {
            At(Host.Stage("52"), "LighthouseIndoors", "InsideHouse/Shop/Canvas/Main Menu/obac").AddComponent<ObjectActivator>();
            Level("Level 5-2", false, () =>
            {
                At(new GameObject("GlobalLights (3)"), "Cabin Interiors");
                GameObject house = At(new GameObject("OutdoorsObjects"), "Lighthouse/Tower/Cylinder (1)", "Lighthouse/Island", "Lighthouse/House");
                house.AddComponent<MeshRenderer>();
                house.AddComponent<BoxCollider>();
                At(house, "Roof", "LargeDoorSmallest Variant (1)");
            });

            // The stage's LighthouseIndoors is placed under Cabin Interiors.
            Assert.Equal("Cabin Interiors", GameObject.Find("LighthouseIndoors").transform.parent.name);
            Assert.Null(GameObject.Find("Island") ?? GameObject.Find("Roof") ?? GameObject.Find("Cylinder (1)"));
            GameObject house = GameObject.Find("House");
            // House stays, but its renderer and collider are switched off.
            Assert.False(house.GetComponent<MeshRenderer>().enabled || house.GetComponent<BoxCollider>().enabled);
            GameObject.Find("obac").GetComponent<ObjectActivator>().Activate();
            Assert.True(Utils.ReadSaveSlot().wrathSwitch2);
        }

        [Fact]
        public void V53HologramSwitch()
        {
            GameObject stage = Host.Stage("53");
            At(stage, "Switch").AddComponent<ObjectActivator>();
            // The breakable's activateOnBreak list holds the stage's Sparks and Switch objects.
            At(stage, "UnrotatedSecret/SecretRoom/ElectricityBox/Breakable").AddComponent<Breakable>().activateOnBreak = new[] { At(stage, "Sparks"), At(stage, "Switch") };
            Level("Level 5-3", false, () =>
            {
                GameObject room = At(new GameObject("Unrotated"), "5 - Hologram Room");
                At(room, "5 Stuff", "5 Nonstuff/Decorations/Hologram");
                for (int i = 0; i < 9; i++)
                    At(room, "5 Nonstuff/Walls/Wall " + i);
                // A second, Rotated copy of the room holds the Glasscase and Hologram Master that
                // the switch removes.
                At(At(new GameObject("Rotated"), "5 - Hologram Room"), "5 Stuff/Glasscase", "5 Nonstuff/Decorations/Hologram Master/A", "5 Nonstuff/Decorations/Hologram Master/B");
            });

            Assert.Equal("5 Stuff", GameObject.Find("53(Clone)").transform.parent.name);
            Assert.Null(GameObject.Find("Wall 2") ?? GameObject.Find("Wall 8"));
            GameObject.Find("Switch").GetComponent<ObjectActivator>().Activate();
            Assert.Null(GameObject.Find("Hologram") ?? GameObject.Find("Hologram Master") ?? GameObject.Find("Glasscase"));
            Assert.True(Utils.ReadSaveSlot().wrathSwitch3);
        }

        [Fact]
        public void V62GateDoorStabberAndLoadSlot()
        {
            // Stage 00 gets an OK button; stage 62 gets activators at three paths, a Nail with
            // audio and renderer, and an inactive Canvas.
            At(Host.Stage("00"), "OK").AddComponent<Button>();
            GameObject stage = Host.Stage("62");
            foreach (string p in new[] { "UnlockRoom/Stabber", "Canvas/Intro/LoadSlotOBA", "Electric Gate/ActivateKey/Key" })
                At(stage, p).AddComponent<ObjectActivator>();
            GameObject nail = At(stage, "UnlockRoom/Attack/ProphetEnterSequence/Nail");
            nail.AddComponent<AudioSource>();
            nail.AddComponent<MeshRenderer>();
            stage.transform.Find("Canvas").gameObject.SetActive(false);
            // Empty is reachable both through an asset bundle and as a registered scene, and
            // Tutorial is registered for the load-slot step.
            AssetBundle.RegisterScene("empty.lvl", "Empty");
            SceneManager.Register("Empty", -1, null);
            SceneManager.Register("Tutorial", 1, null);
            Level("Level 6-2", false, () =>
            {
                GameObject player = new GameObject("Player");
                player.AddComponent<NewMovement>().rb = player.AddComponent<Rigidbody>();
                new GameObject("Canvas").AddComponent<OptionsMenuToManager>().opm = new GameObject("Options").AddComponent<OptionsManager>();
                GameObject door = At(new GameObject("FirstRoom"), "Room/FinalDoor");
                door.AddComponent<FinalDoor>().doors = new[] { door.AddComponent<Door>() };
                At(new GameObject("1 - Entryway"), "Platforming/Walls/Cube (8)");
            });
            // Reassigned to the 62 clone found in the loaded level.
            stage = GameObject.Find("62(Clone)");
            NewMovement player = MonoSingleton<NewMovement>.Instance;
            // Volume before the ending, compared once it fades back.
            float volume = AudioListener.volume;

            stage.transform.Find("Electric Gate/ActivateKey/Key").GetComponent<ObjectActivator>().Activate();
            Assert.True(DisableEnemySpawns.SpawnsDisabled);
            GameObject.Find("FinalDoor").GetComponent<Door>().onFullyOpened.Invoke();
            Assert.Null(GameObject.Find("Cube (8)"));
            // The stabber starts the ending: jumping blocked and intro mode on; hp reads 90 after
            // 10 steps and 1 after 300 more.
            stage.transform.Find("UnlockRoom/Stabber").GetComponent<ObjectActivator>().Activate();
            GameObject canvas = V62.heresyEndCanvas;
            Assert.True(player.modNoJump && MonoSingleton<OptionsManager>.Instance.inIntro);
            Host.Step(10);
            Assert.Equal(90, player.hp);
            Host.Step(300);
            Assert.Equal(1, player.hp);
            // Steps at most 400 frames until Empty is active; then the end canvas shows, volume is
            // under 0.05 and spawns are back on.
            for (int i = 0; i < 400 && SceneManager.GetActiveScene().name != "Empty"; i++)
                Host.Step();
            Assert.True(SceneManager.GetActiveScene().name == "Empty" && canvas.activeSelf && AudioListener.volume < 0.05f);
            Assert.False(DisableEnemySpawns.SpawnsDisabled);
            Host.Step(300);
            Assert.Equal(volume, AudioListener.volume);

            // Reloading the level no longer places the 62 stage.
            SceneHelper.LoadScene("Level 6-2");
            Assert.Null(GameObject.Find("62(Clone)"));
            // The load-slot activator clears V62's private heresyEmptyScene bundle, destroys the
            // canvas, switches to slot 10 in the special mode and loads Tutorial; a later reload
            // still places no stage.
            canvas.transform.Find("Intro/LoadSlotOBA").GetComponent<ObjectActivator>().Activate();
            Assert.True(Traverse.Create(typeof(V62)).Field<AssetBundle>("heresyEmptyScene").Value == null && canvas == null);
            Assert.True(GameProgressSaver.currentSlot == 10 && ProjectProphet.gabeOn && SceneHelper.CurrentScene == "Tutorial");
            SceneHelper.LoadScene("Level 6-2");
            Assert.Null(GameObject.Find("62(Clone)"));
        }

        private static GameObject At(GameObject root, params string[] paths)
        {
            // With no paths, the root itself is returned.
            GameObject leaf = root;
            foreach (string path in paths)
            {
                // Every path restarts from root, so only the leaf of the last path is returned.
                leaf = root;
                foreach (string part in path.Split('/'))
                {
                    Transform t = leaf.transform.Find(part);
                    // An existing child is reused, so paths sharing a prefix such as D/ share one
                    // D object; missing parts are created with Host.Child.
                    leaf = t != null ? t.gameObject : Host.Child(leaf, part);
                }
            }
            return leaf;
        }

        // Loads a level (with a camera) in the given mode; a normal-mode level starts from a blank progress save.
        private void Level(string name, bool special, Action build)
        {
            // The mode is set before the save is written and the scene loaded.
            ProjectProphet.SwitchGabe(special);
            if (!special)
            {
                Utils.WriteSaveSlot(new ProphetProgress());
                wrote = true;
            }
            // Build index 5; the builder adds a Main Camera with CameraController and Camera
            // before the test's own objects, and build may be null.
            SceneManager.Register(name, 5, () =>
            {
                GameObject cam = new GameObject("Main Camera");
                cam.AddComponent<CameraController>().cam = cam.AddComponent<Camera>();
                build?.Invoke();
            });
            SceneHelper.LoadScene(name);
        }

        /// <summary>
        /// Direct children only, in sibling order.
        /// </summary>
        private static string[] Names(Transform t) => t.Cast<Transform>().Select(c => c.name).ToArray();

        private static ObjectActivator[] Pair(string name)
        {
            GameObject go = new GameObject(name);
            return new[] { go.AddComponent<ObjectActivator>(), go.AddComponent<ObjectActivator>() };
        }

        private static ShopZone Shop(string name)
        {
            ShopZone shop = new GameObject(name).AddComponent<ShopZone>();
            shop.music = shop.gameObject.AddComponent<AudioSource>();
            return shop;
        }

        private static WeaponPickUp Pickup()
        {
            // A revolver pickup with an Animator and a Revolver Model child, both of which the
            // crossbow edit is expected to strip.
            GameObject pickup = new GameObject("RevolverPickUp");
            pickup.AddComponent<Animator>();
            At(pickup, "Revolver Model");
            return pickup.AddComponent<WeaponPickUp>();
        }

        private static void AssertCrossbow(WeaponPickUp pickup)
        {
            // One step first; then the pickup must have lost its Animator, have only the stage's
            // CrossbowPickup child, and hold crossbow[0] in its private weapon field, read with
            // Harmony's Traverse.
            Host.Step();
            Assert.Null(pickup.GetComponent<Animator>());
            Assert.Equal(new[] { "CrossbowPickup" }, Names(pickup.transform));
            Assert.Same(MetaDatabase.resources.crossbow[0], Traverse.Create(pickup).Field("weapon").GetValue());
        }
    }
}
