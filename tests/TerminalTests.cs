/*
 * Tests how the terminal's custom weapons, tips, style names and color presets reach the shop, the
 * gun color controller and the style HUD when a scene starts. Each test picks a save slot and
 * replaces MetaDatabase.terminal.weapons. Load then registers a scene whose build action creates
 * the objects, loads it and steps the host once. BuildShop lays out the shop by child index using
 * Path and Add, so Text can read back whatever ended up at the same index paths. Dispose restores
 * the weapon list and slot 0 so that one test cannot leak state into the next.
 */
using System;
using System.Linq;
using ProjectProphet.Behaviours;
using ProjectProphet.Example;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace ProjectProphet.Tests
{
    public class TerminalTests : IDisposable
    {
        /// <summary>
        /// Shared placeholder sprite, placed only at rows child 3, child 2. The under-construction
        /// test compares rows against it by reference, so it must be one instance.
        /// </summary>
        private static readonly Sprite Mark = new Sprite { name = "question mark" };
        /// <summary>
        /// The weapon array as Game.Start left it. The tests overwrite the shared terminal's array,
        /// so Dispose puts this one back.
        /// </summary>
        private readonly CustomTerminalWeapon[] before;

        public TerminalTests()
        {
            Game.Start();
            before = MetaDatabase.terminal.weapons;
        }

        /// <summary>
        /// Several tests switch to slot 10, which turns gabeOn on, so cleanup returns to slot 0.
        /// </summary>
        public void Dispose()
        {
            MetaDatabase.terminal.weapons = before;
            GameProgressSaver.SetSlot(0);
        }

        [Fact]
        public void ShopStartTakesTerminalWeapons()
        {
            GameProgressSaver.SetSlot(10);
            MetaDatabase.terminal.weapons = new[] { Weapon("Rod", 3) };
            Transform gear = LoadShop("Level 0-4", true).GetComponentInChildren<ShopGearChecker>().transform;

            // Level 0-4 is expected to show the tip stored under number key 4.
            Assert.Equal(MetaDatabase.levelNumberToTip[4].GetTipOfTheDay(), Tip());
            // BuildShop puts weapon w's label at gear child w + 3. Weapon 0 therefore shows "Rod",
            // while weapon 1 (child 4) keeps "stock" because the terminal lists only one weapon.
            Assert.Equal("Rod", Text(gear, 3, 1).text);
            Assert.Equal("stock", Text(gear, 4, 1).text);
            // Weapon 0's panel is gear child 9, following w + 9 in BuildShop.
            Transform panel = gear.GetChild(9);
            Transform info = panel.Find("Info Screen");
            Assert.Equal("Rod", Text(info, 2).text);
            Assert.Equal("<color=orange>DATA:</color>\nRod data", Text(info.Find("Scroll View"), 0, 0).text);
            // Row 2 is variant 2, and its cost of 12 comes from 10 + v in Weapon.
            Transform row = panel.GetChild(1).GetChild(2);
            Assert.Equal("Rod 2", Text(row, 3).text);
            Assert.Equal(12, row.GetComponent<VariationInfo>().cost);
            // The helper writes a literal backslash-n, and the shop is expected to show a real
            // line break. The text sits at rows child 7 (v + 5 for v = 2), child 3.
            Assert.Equal("Rod 2 line\nnext", Text(panel.GetChild(1), 7, 3).text);
            // The variant icon is expected on both the row's nested image and the image under rows
            // child v + 5.
            Assert.Equal("icon 2", row.GetChild(5).GetChild(4).GetChild(4).GetComponent<Image>().sprite.name);
            Assert.Equal("icon 2", panel.GetChild(1).GetChild(7).GetChild(1).GetChild(0).GetComponent<Image>().sprite.name);
            Transform colors = panel.Find("Color Screen");
            Assert.Equal("-- ROD COLOR -- ", colors.Find("Title").GetComponent<TextMeshProUGUI>().text);
            // Preset c goes to child c + 3, so "Ash", the second preset, is expected at child 4 of
            // the Alternate side.
            Assert.Equal("Ash", Text(colors.Find("Alternate"), 1, 4, 0, 0).text);
            Assert.Equal("UNLOCK CUSTOM COLOR\nFOR ROD", Text(colors.Find("Standard").Find("Custom"), 3, 3, 0).text);
        }

        [Fact]
        public void GunColorControllerStartTakesTerminalPresets()
        {
            GameProgressSaver.SetSlot(10);
            MetaDatabase.terminal.weapons = Enumerable.Range(0, 5).Select(i => Weapon("W" + i, 1, i)).ToArray();
            // The GunColorController is created inside the scene build so that its start logic
            // runs during the single host step.
            Load("Level 0-4", () => new GameObject("Colors").AddComponent<GunColorController>());
            GunColorController gcc = MonoSingleton<GunColorController>.Instance;

            // Weapons 0 to 4 map to the revolver, shotgun, nailgun, railcannon and rocket launcher
            // arrays. Index 0 stays null and the weapon's two presets land at 1 and 2. Preset R
            // feeds color1 and B feeds color3, so weapon 3 gives an r of 3 at index 1.
            GunColorPreset[][] slots = { gcc.revolverColors, gcc.shotgunColors, gcc.nailgunColors, gcc.railcannonColors, gcc.rocketLauncherColors };
            for (int i = 0; i < 5; i++)
            {
                Assert.Null(slots[i][0]);
                Assert.Equal((float)i, slots[i][1].color1.r);
                Assert.Equal(0.5f, slots[i][2].color3.b);
            }
        }

        [Fact]
        public void StyleHudStartTakesStyleNamesAndFreshness()
        {
            Load("Level 0-4", () => new GameObject("Style").AddComponent<StyleHUD>());
            StyleHUD hud = MonoSingleton<StyleHUD>.Instance;
            // Points are added under the style id, and the HUD is expected to show the display
            // name mapped from the style table.
            hud.AddPoints(100, "gabriel.divineslice");

            Assert.Equal("DIVINE SLICE", hud.shownNames.Last());
            // An id can map to an empty display name, and the test expects that empty value to be
            // kept as is.
            Assert.Equal(string.Empty, hud.displayNames["justice.hit"]);
            Assert.Equal(0.9f, hud.freshnessValues["justice.pierce"]);
        }

        [Fact]
        public void TipComesByNumberThenByNameElseStays()
        {
            GameProgressSaver.SetSlot(10);
            MetaDatabase.terminal.weapons = new[] { Weapon("Rod", 3) };

            // "Endless" has no level number in its name, so its tip is expected to come from the
            // name table.
            LoadShop("Endless", true);
            Assert.Equal(MetaDatabase.levelNameToTip["Endless"].GetTipOfTheDay(), Tip());
            // Level 0-6 matches neither table (number keys are 2, 3, 4, 5 and 11), so the stock
            // tip stays. The weapon labels are still replaced.
            Transform gear = LoadShop("Level 0-6", true).GetComponentInChildren<ShopGearChecker>().transform;
            Assert.Equal("stock tip", Tip());
            Assert.Equal("Rod", Text(gear, 3, 1).text);
            // A shop without the gear checker keeps even a tip that exists.
            LoadShop("Level 0-4", false);
            Assert.Equal("stock tip", Tip());
        }

        [Fact]
        public void MissingVariantsAreUnderConstruction()
        {
            // With only one variant, rows 1 and 2 have no data to show.
            GameProgressSaver.SetSlot(10);
            MetaDatabase.terminal.weapons = new[] { Weapon("Rod", 1) };
            Transform rows = LoadShop("Level 0-4", true).GetComponentInChildren<ShopGearChecker>().transform.GetChild(9).GetChild(1);

            Assert.Equal("Rod 0", Text(rows.GetChild(0), 3).text);
            Assert.NotNull(rows.GetChild(0).GetComponent<ShopButton>());
            for (int v = 1; v < 3; v++)
            {
                Transform row = rows.GetChild(v);
                Assert.Equal("???", Text(row, 3).text);
                Assert.Equal("UNDER CONSTRUCTION", Text(row, 4).text);
                Assert.Null(row.GetComponent<VariationInfo>());
                Assert.Null(row.GetComponent<ShopButton>());
                // Unfilled rows are expected to lose their VariationInfo and ShopButton, to hide
                // child 5, and to take the shared Mark sprite.
                Assert.False(row.GetChild(5).gameObject.activeSelf);
                Assert.Same(Mark, row.GetChild(2).GetComponent<Image>().sprite);
                Assert.Same(Mark, row.GetChild(5).GetChild(4).GetChild(4).GetComponent<Image>().sprite);
            }
        }

        [Fact]
        public void NormalModeLeavesShopAndColorsAlone()
        {
            // Slot 0 has gabeOn off, so the shop text, the tip and the gun colors are all expected
            // to stay as built.
            GameProgressSaver.SetSlot(0);
            MetaDatabase.terminal.weapons = new[] { Weapon("Rod", 3) };
            Transform gear = LoadShop("Level 0-4", true, () => new GameObject("Colors").AddComponent<GunColorController>()).GetComponentInChildren<ShopGearChecker>().transform;

            Assert.Equal("stock tip", Tip());
            Assert.Equal("stock", Text(gear, 3, 1).text);
            Assert.Equal("stock", Text(gear.GetChild(9).GetChild(1).GetChild(0), 3).text);
            // The revolverColors array is never assigned when slot 0 is active.
            Assert.Null(MonoSingleton<GunColorController>.Instance.revolverColors);
        }

        private static void Load(string scene, Action build)
        {
            // The build action becomes the scene's content. Stepping once after loading lets the
            // new objects' start logic run before the test reads them.
            SceneManager.Register(scene, 5, build);
            SceneHelper.LoadScene(scene);
            Host.Step();
        }

        /// <summary>
        /// The extra action runs after BuildShop inside the same build, so its objects share the
        /// shop's scene. The method returns the first ShopZone it finds.
        /// </summary>
        private static ShopZone LoadShop(string scene, bool gear, Action more = null)
        {
            Load(scene, () =>
            {
                BuildShop(gear);
                more?.Invoke();
            });
            return UnityEngine.Object.FindObjectOfType<ShopZone>();
        }

        /// <summary>
        /// Reads the text at Canvas, 1, 0, 1, which is the path where BuildShop writes "stock tip".
        /// </summary>
        private static string Tip() => Text(UnityEngine.Object.FindObjectOfType<ShopZone>().transform.Find("Canvas"), 1, 0, 1).text;

        /// <summary>
        /// Builds a weapon named name with two presets, "Gold" and "Ash". It has variants numbered
        /// 0 to variants − 1, each with an icon named "icon v" and a cost of 10 + v. The red
        /// parameter sets the presets' red channel, so tests can tell weapons apart.
        /// </summary>
        private static CustomTerminalWeapon Weapon(string name, int variants, int red = 1)
        {
            CustomTerminalWeapon wpn = ScriptableObject.CreateInstance<CustomTerminalWeapon>();
            wpn.Name = name;
            wpn.Description = name + " data";
            wpn.colors = new[] { Preset("Gold", red), Preset("Ash", red) };
            wpn.variants = Enumerable.Range(0, variants).Select(v =>
            {
                Variant variant = ScriptableObject.CreateInstance<Variant>();
                variant.Name = name + " " + v;
                // The doubled backslash keeps a literal backslash-n in the string, so the shop's
                // conversion to a line break can be checked.
                variant.Description = name + " " + v + " line\\nnext";
                variant.Icon = new Sprite { name = "icon " + v };
                variant.Cost = 10 + v;
                return variant;
            }).ToArray();
            return wpn;
        }

        private static ColorPreset Preset(string name, int red)
        {
            ColorPreset preset = ScriptableObject.CreateInstance<ColorPreset>();
            preset.Name = name;
            // The red value goes into R and 0.5 blue into B; the color preset test reads them back
            // as color1.r and color3.b.
            preset.R = new Color(red, 0, 0);
            preset.B = new Color(0, 0, 0.5f);
            return preset;
        }

        /// <summary>
        /// The game's shop layout, with only the children the terminal looks up.
        /// </summary>
        private static void BuildShop(bool withGear)
        {
            Transform shop = new GameObject("Shop").AddComponent<ShopZone>().transform;
            // The tip text is the only part a shop without gear gets.
            Add<TextMeshProUGUI>(Node(shop, "Canvas"), 1, 0, 1).text = "stock tip";
            if (!withGear)
                return;
            Transform gear = Node(shop, "Gear");
            gear.gameObject.AddComponent<ShopGearChecker>();
            // Each of the five weapons gets a label at gear child w + 3 and a panel at child w +
            // 9. Path pads with filler children, so creating the label for w = 0 already makes
            // children 0 to 3, and the panel call then adds children 4 to 9.
            for (int w = 0; w < 5; w++)
            {
                Add<TextMeshProUGUI>(gear, w + 3, 1).text = "stock";
                Transform panel = Path(gear, w + 9);
                Transform rows = Path(panel, 1);
                for (int v = 0; v < 3; v++)
                {
                    // Walking to child v + 5 first gives rows at least v + 6 children, so the
                    // GetChild(v) below cannot go out of range.
                    Path(rows, v + 5, 1);
                    Transform row = rows.GetChild(v);
                    row.gameObject.AddComponent<VariationInfo>();
                    row.gameObject.AddComponent<ShopButton>();
                    Add<Image>(row, 2);
                    Add<TextMeshProUGUI>(row, 3).text = "stock";
                    Add<TextMeshProUGUI>(row, 4);
                    Add<Image>(row, 5, 4, 4);
                    Add<Image>(rows, v + 5, 1, 0);
                    Add<TextMeshProUGUI>(rows, v + 5, 2);
                    Add<TextMeshProUGUI>(rows, v + 5, 3);
                }
                // Rows child 3 is neither a variant row (0 to 2) nor a detail node (5 to 7), so
                // the Mark sprite has its own node.
                Add<Image>(rows, 3, 2).sprite = Mark;
                Transform info = Node(panel, "Info Screen");
                Add<TextMeshProUGUI>(info, 2);
                Add<TextMeshProUGUI>(Node(info, "Scroll View"), 0, 0);
                Transform colors = Node(panel, "Color Screen");
                Node(colors, "Title").gameObject.AddComponent<TextMeshProUGUI>();
                // Both color sides get preset texts at 1, 3, 0, 0 and 1, 4, 0, 0, plus the unlock
                // text under Custom.
                foreach (string side in new[] { "Standard", "Alternate" })
                {
                    Transform cols = Node(colors, side);
                    for (int c = 0; c < 2; c++)
                        Add<TextMeshProUGUI>(cols, 1, c + 3, 0, 0);
                    Add<TextMeshProUGUI>(Node(cols, "Custom"), 3, 3, 0);
                }
            }
        }

        private static Transform Node(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            // Passing false keeps the new object's local position, rotation and scale as they are.
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        /// <summary>
        /// Follows child indexes from t, making unnamed children where they are missing.
        /// </summary>
        private static Transform Path(Transform t, params int[] indexes)
        {
            // Existing children are reused, so repeated calls on overlapping paths share nodes and
            // only pad where an index is missing.
            foreach (int i in indexes)
            {
                while (t.childCount <= i)
                    Node(t, "-");
                t = t.GetChild(i);
            }
            return t;
        }

        /// <summary>
        /// Adds the component at the end of the index path, creating the path first if needed.
        /// </summary>
        private static T Add<T>(Transform t, params int[] indexes) where T : Component => Path(t, indexes).gameObject.AddComponent<T>();

        /// <summary>
        /// Reads the text component at the index path; it pads the path too, so a path that was
        /// never built still resolves.
        /// </summary>
        private static TextMeshProUGUI Text(Transform t, params int[] indexes) => Path(t, indexes).GetComponent<TextMeshProUGUI>();
    }
}
