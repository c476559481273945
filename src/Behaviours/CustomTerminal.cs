/*
 * Defines asset types for custom shop weapons: a name, a description, a preview model key, color
 * presets and variants. It also defines a component that writes those assets into the game's
 * weapon terminal UI. Apply works on one ShopZone. It sets the tip of the day, then walks fixed
 * child indices of the gear checker's hierarchy for five weapon slots, swapping in preview models
 * and relabelling the color buttons. It then collects the UI of every variant slot in a first pass
 * and fills or blanks those slots in a second pass. ApplyColors works separately, writing each
 * weapon's color presets into a GunColorController. In both methods the position of a weapon in
 * the array picks its slot.
 */
using ProjectProphet.Patching;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace ProjectProphet.Behaviours
{
    /// <summary>
    /// One weapon variation shown on the terminal. A FontSize of 0 leaves the title's font size
    /// unchanged, and Cost is copied onto the slot's VariationInfo.
    /// </summary>
    [CreateAssetMenu(menuName ="ULTRAKILL/Variant")]
    [System.Serializable]
    public class Variant : ScriptableObject
    {
        public string Name;
        public int FontSize;
        public string Description;
        public Sprite Icon;
        public int Cost;
    }

    /// <summary>
    /// A named color preset. Name becomes a color button label, and R, G and B are passed in that
    /// order to the GunColorPreset constructor.
    /// </summary>
    [CreateAssetMenu(menuName = "ULTRAKILL/Color Preset")]
    [System.Serializable]
    public class ColorPreset : ScriptableObject
    {
        public string Name;
        public Color R;
        public Color G;
        public Color B;
    }

    /// <summary>
    /// One terminal weapon. An empty PreviewModelKey keeps the existing preview model. colors can
    /// hold at most four entries, because ApplyColors stores them at indices 1 to 4 of a
    /// five-element array.
    /// </summary>
    [CreateAssetMenu(menuName = "ULTRAKILL/Custom Terminal Weapon")]
    public class CustomTerminalWeapon : ScriptableObject
    {
        public string Name;
        public string Description;
        public string PreviewModelKey;
        
        public ColorPreset[] colors;
        
        public Variant[] variants;
        public Variant[] altVariants;
    }

    public class CustomTerminal : MonoBehaviour
    {
        /// <summary>
        /// Index 0 to 4 maps to the revolver, shotgun, nailgun, railcannon and rocket launcher
        /// slots. More than five entries overrun the five-slot arrays in Apply.
        /// </summary>
        public CustomTerminalWeapon[] weapons;

        /// <summary>
        /// Static, so it is read from the first terminal processed and then shared by every
        /// CustomTerminal. It is the placeholder icon for variant slots with no variant.
        /// </summary>
        static Sprite QuestionMark;

        /// <summary>
        /// UI references for one variant slot, gathered before any slot is changed. The entry stays
        /// default, with all fields null, when the slot has no VariationInfo.
        /// </summary>
        struct VariationStuffs
        {
            public Image Icon;
            public Image Icon2;
            public TextMeshProUGUI Title;
            public TextMeshProUGUI Subtext;
            public VariationInfo Info;
            public TextMeshProUGUI InfoTitle;
            public Image InfoIcon;
            public TextMeshProUGUI InfoDesc;
        }

        /// <summary>
        /// Replaces each weapon's whole preset array. Index 0 stays null and presets start at index
        /// 1, so three presets fill indices 1 to 3 and leave 0 and 4 null. A weapon at index 5 or
        /// above gets an array built that is assigned nowhere.
        /// </summary>
        public void ApplyColors(GunColorController gcc)
        {
            for(int i = 0; i < weapons.Length; i++)
            {
                GunColorPreset[] newStandards = new GunColorPreset[5];
                CustomTerminalWeapon wpn = weapons[i];
                for(int j = 0; j < wpn.colors.Length; j++)
                {
                    ColorPreset preset = wpn.colors[j];
                    GunColorPreset colorPreset = new GunColorPreset(preset.R, preset.G, preset.B);
                    newStandards[j + 1] = colorPreset;
                }
                switch(i)
                {
                    case 0:
                        gcc.revolverColors = newStandards;
                        break;
                    case 1:
                        gcc.shotgunColors = newStandards;
                        break;
                    case 2:
                        gcc.nailgunColors = newStandards;
                        break;
                    case 3:
                        gcc.railcannonColors = newStandards;
                        break;
                    case 4:
                        gcc.rocketLauncherColors = newStandards;
                        break;
                }
            }
        }

        private void ApplyColorButtons(Transform parent, ColorPreset[] presets, string wpnName)
        {
            // The preset buttons begin at child 3 of the nav bar, so preset c is labelled on child
            // c+3; preset 0 lands on child 3.
            Transform navBar = parent.GetChild(1);
            for (int c = 0; c < presets.Length; c++)
            {
                TextMeshProUGUI btnText = navBar.GetChild(c + 3).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
                btnText.text = presets[c].Name;
            }

            Transform customGroup = parent.Find("Custom");
            TextMeshProUGUI customBtn = customGroup.GetChild(3).GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>();
            // The weapon name is upper-cased, so "Nailgun" gives a second line reading "FOR
            // NAILGUN".
            customBtn.text = "UNLOCK CUSTOM COLOR\nFOR " + wpnName.ToUpper();
        }

        /// <summary>
        /// Instantiates the prefab with no parent and records its own local position, rotation and
        /// scale. It then hides every existing child of grp. SetParent keeps world placement by
        /// default, so those recorded values are reapplied after reparenting; that makes the
        /// prefab's stored offsets relative to grp. When a getter is given, it is pointed at the
        /// new model's GunColorGetter components.
        /// </summary>
        private void ReplacePreviewModel(GunColorTypeGetter getter, Transform grp, GameObject prefab)
        {
            GameObject newModel = Instantiate(prefab);
            if (getter != null)
            {
                GunColorGetter[] newGetters = newModel.GetComponentsInChildren<GunColorGetter>();
                getter.previewModel = newGetters;
            }
            Transform newTsf = newModel.transform;
            Vector3 localPos = newTsf.localPosition;
            Quaternion localRot = newTsf.localRotation;
            Vector3 localScale = newTsf.localScale;
            foreach (Transform child in grp)
            {
                child.gameObject.SetActive(false);
            }
            newTsf.SetParent(grp);
            newTsf.localPosition = localPos;
            newTsf.localRotation = localRot;
            newTsf.localScale = localScale;
        }

        /// <summary>
        /// Only the tip text is written before the weapon loops. Slots whose index is at or past
        /// weapons.Length keep their original UI.
        /// </summary>
        public void Apply(ShopZone zone)
        {
            ShopGearChecker gearChecker = zone.GetComponentInChildren<ShopGearChecker>(true);
            Utils.Log(zone.gameObject.name + ": Shop Zone Applying...");
            // The true argument makes the search include inactive children. A zone without a gear
            // checker is left completely untouched, including its tip.
            if (gearChecker == null)
                return;

            Utils.Log(zone.gameObject.name + ": Shop Zone Gear Check Found...");

            string sceneName = SceneHelper.CurrentScene;
            TipOfTheDay tip = null;

            if(!string.IsNullOrEmpty(sceneName))
            {
                int levelNumber;
                // Scene names that convert to a level number look up the tip by number, and any
                // other name looks it up by the name itself. A missed lookup leaves tip null, so
                // the tip text is not changed.
                if (Utils.CastLevelNameToInt(sceneName, out levelNumber))
                    MetaDatabase.levelNumberToTip.TryGetValue(levelNumber, out tip);
                else
                    MetaDatabase.levelNameToTip.TryGetValue(sceneName, out tip);
            }

            if(tip != null)
            {
                TextMeshProUGUI text = zone.transform.Find("Canvas").GetChild(1).GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>();
                text.text = tip.GetTipOfTheDay();
            }

            Transform gunControl = gearChecker.transform;

            TextMeshProUGUI[] weaponTitles = new TextMeshProUGUI[5];
            TextMeshProUGUI[] infoTitles = new TextMeshProUGUI[5];
            TextMeshProUGUI[] infoDescs = new TextMeshProUGUI[5];

            // Within the gear checker, each weapon's title is child w+3 and its info panel is
            // child w+9; for example, weapon 0 uses children 3 and 9.
            for (int w = 0; w < weaponTitles.Length; w++)
            {
                weaponTitles[w] = gunControl.GetChild(w + 3).GetChild(1).GetComponent<TextMeshProUGUI>();
                
                Transform wpnInfo = gunControl.GetChild(w + 9);
                Transform infoScreen = wpnInfo.Find("Info Screen");

                infoTitles[w] = infoScreen.GetChild(2).GetComponent<TextMeshProUGUI>();
                infoDescs[w] = infoScreen.Find("Scroll View").GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();

                Transform wpnCols = wpnInfo.Find("Color Screen");
                Transform standardCols = wpnCols.Find("Standard");

                if (weapons.Length > w)
                {
                    string previewModelKey = weapons[w].PreviewModelKey;
                    if(!string.IsNullOrEmpty(previewModelKey))
                    {
                        // WaitForCompletion blocks until the Addressables load finishes, so the
                        // prefab is ready before the next line. A null result skips the swap.
                        GameObject prefab = Addressables.LoadAssetAsync<GameObject>(weapons[w].PreviewModelKey).WaitForCompletion();
                        if(prefab != null)
                        {
                            GunColorTypeGetter gctg = standardCols.gameObject.GetComponent<GunColorTypeGetter>();
                            // The same prefab is instantiated twice: once under the standard color
                            // screen, with its color getter rewired, and once on the info screen,
                            // with no getter.
                            ReplacePreviewModel(gctg, standardCols.GetChild(0), prefab);
                            ReplacePreviewModel(null, infoScreen.GetChild(1).GetChild(0), prefab);
                        }
                    }
                }

                Transform altcols = wpnCols.Find("Alternate");
                // A slot with no weapon keeps its color-screen title and button labels.
                if (w > weapons.Length - 1)
                    continue;

                wpnCols.Find("Title").GetComponent<TextMeshProUGUI>().text = "-- " + weapons[w].Name.ToUpper() + " COLOR -- ";
                ColorPreset[] presets = weapons[w].colors;
                // These use Unity's object-to-bool conversion, so a missing Standard or Alternate
                // group skips its labelling.
                if(standardCols)
                    ApplyColorButtons(standardCols, presets, weapons[w].Name); 
                if(altcols)
                    ApplyColorButtons(altcols, presets, weapons[w].Name);
            }

            // A grid of five weapon slots by three variant slots. The loop fills it for every
            // slot, whether or not a weapon exists there.
            VariationStuffs[,] variationStuffs = new VariationStuffs[5, 3];

            for (int w = 0; w < variationStuffs.GetLength(0); w++)
            {
                Transform wpnInfo = gunControl.GetChild(w + 9);
                for (int v = 0; v < variationStuffs.GetLength(1); v++)
                {
                    // Logging only; these lines have no effect on the UI.
                    if (w < weapons.Length && v < weapons[w].variants.Length)
                        Utils.Log($"{w}{v} - Weapon {weapons[w].variants[v].Name}");
                    else
                        Utils.Log($"{w}{v} - Weapon Not Found");

                    // Variant slot v is child v of the panel's child 1, and its info group is
                    // child v+5, so v = 0, 1, 2 maps to children 5, 6, 7.
                    Transform icons = wpnInfo.GetChild(1).GetChild(v);
                    VariationInfo vi = icons.GetComponent<VariationInfo>();
                    if (vi == null)
                    {
                        // The grid entry stays default; the second pass then skips this slot or
                        // writes into its null fields.
                        continue;
                    }

                    Image icon = vi.transform.GetChild(2).GetComponent<Image>();
                    Image icon2 = vi.transform.GetChild(5).GetChild(4).GetChild(4).GetComponent<Image>();
                    TextMeshProUGUI title = vi.transform.GetChild(3).GetComponent<TextMeshProUGUI>();
                    TextMeshProUGUI subtext = vi.transform.GetChild(4).GetComponent<TextMeshProUGUI>();

                    Transform infoGroup = wpnInfo.GetChild(1).GetChild(v + 5);
                    Image infoIcon = infoGroup.GetChild(1).GetChild(0).GetComponent<Image>();
                    TextMeshProUGUI infoTitle = infoGroup.GetChild(2).GetComponent<TextMeshProUGUI>();
                    TextMeshProUGUI infoDesc = infoGroup.GetChild(3).GetComponent<TextMeshProUGUI>();

                    variationStuffs[w, v] = new VariationStuffs()
                    {
                        Info = vi,
                        Icon = icon,
                        Title = title,
                        InfoTitle = infoTitle,
                        InfoDesc = infoDesc,
                        InfoIcon = infoIcon,
                        Icon2 = icon2,
                        Subtext = subtext
                    };
                }
            }

            // The placeholder is read once from a fixed image under the first weapon panel. This
            // happens before the loop below overwrites slot icons.
            if(QuestionMark == null)
            {
                Transform revInfo = gunControl.GetChild(9);
                QuestionMark = revInfo.GetChild(1).GetChild(3).GetChild(2).GetComponent<Image>().sprite;
            }

            // Writes weapon data into the slots collected above. weaponTitles and the grid have
            // only five rows, so weapons past index 4 throw here.
            for(int w = 0; w < weapons.Length; w++)
            {
                CustomTerminalWeapon wpn = weapons[w];
                weaponTitles[w].text = wpn.Name;
                int variantsLength = wpn.variants.Length;
                for(int v = 0;  v < 3; v++)
                {
                    VariationStuffs stuff = variationStuffs[w, v];
                    // Slots past the variant count become placeholders; with two variants, slot 2
                    // is blanked. The code hides child 5, destroys the VariationInfo and the
                    // ShopButton on the icon's parent, and shows "???" with the question-mark
                    // icon.
                    if (v >= variantsLength)
                    {
                        if (stuff.Info != null)
                        {
                            stuff.Info.transform.GetChild(5).gameObject.SetActive(false);
                            Destroy(stuff.Info);
                        }
                        else
                            continue;

                        Destroy(stuff.Icon.transform.parent.GetComponent<ShopButton>());

                        stuff.Title.text = "???";
                        stuff.Subtext.text = "UNDER CONSTRUCTION";

                        stuff.Icon.sprite = QuestionMark;
                        // The placeholder icon is resized to 60 by 60 and moved to a fixed local
                        // position.
                        stuff.Icon.rectTransform.sizeDelta = Vector2.one * 60;
                        stuff.Icon.rectTransform.localPosition = new Vector3(-330, 0, -15);

                        stuff.Icon2.sprite = QuestionMark;

                        continue;
                    }

                    Variant variant = wpn.variants[v];

                    stuff.Title.text = variant.Name;
                    // The title auto-sizes between sizes 5 and 18 inside a box 100 units wide.
                    stuff.Title.enableAutoSizing = true;
                    stuff.Title.fontSizeMin = 5;
                    stuff.Title.fontSizeMax = 18;
                    Vector2 titleSize = stuff.Title.rectTransform.sizeDelta;
                    titleSize.x = 100;
                    stuff.Title.rectTransform.sizeDelta = titleSize;
                    // This applies only when the variant sets a nonzero FontSize.
                    if (variant.FontSize != 0)
                        stuff.Title.fontSize = variant.FontSize;
                    stuff.Icon.sprite = variant.Icon;
                    stuff.Icon2.sprite = variant.Icon;

                    stuff.Info.cost = variant.Cost;

                    stuff.InfoTitle.text = variant.Name;
                    string desc = variant.Description;
                    // Turns the two-character text backslash-n into a real line break, so assets
                    // can store line breaks as literal "\n".
                    desc = desc.Replace("\\n", "\n");
                    stuff.InfoDesc.text = desc;
                    stuff.InfoDesc.enableAutoSizing = true;
                    stuff.InfoDesc.fontSizeMin = 0;
                    stuff.InfoDesc.fontSizeMax = 32;
                    stuff.InfoTitle.enableAutoSizing = true;
                    stuff.InfoTitle.fontSizeMin = 0;
                    stuff.InfoTitle.fontSizeMax = 32;
                    stuff.InfoIcon.sprite = variant.Icon;
                }
                infoTitles[w].text = wpn.Name;
                // TextMeshPro rich text colors the "DATA:" prefix orange, and the weapon
                // description goes on the next line.
                infoDescs[w].text = "<color=orange>DATA:</color>\n" + wpn.Description;
            }
        }
    }
}
