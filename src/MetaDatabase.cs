/*
 * Holds the mod's global data in static fields and fills them through three init methods. InitWeps
 * loads the core bundle and the resources object, InitStageAddons scans this assembly by
 * reflection for attributed stage hooks and tips, and InitStyleKVPs builds the style and freshness
 * lists. Each init method replaces its fields outright, so a field read before its init method has
 * run is null.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using HarmonyLib;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using ProjectProphet.Patching;

namespace ProjectProphet
{
    public static class MetaDatabase
    {
        /// <summary>
        /// Marked DontUnloadUnusedAsset in InitWeps so Resources.UnloadUnusedAssets does not
        /// release it.
        /// </summary>
        public static AssetBundle coreBundle;
        public static GameObject newShopPrefab;
        public static ProphetResources resources;
        public static Behaviours.CustomTerminal terminal;

        private const string StageAddonsNamespace = "ProjectProphet.StageAddons";

        /// <summary>
        /// Keyed by the attribute's stage number; each value carries the MethodInfo it was found
        /// on.
        /// </summary>
        public static Dictionary<int, StageAddon> levelNumberToAddon;
        /// <summary>
        /// Holds only tips with no sceneOverride; a tip naming a scene goes to levelNameToTip
        /// instead, so each tip lands in exactly one table.
        /// </summary>
        public static Dictionary<int, TipOfTheDay> levelNumberToTip;
        public static Dictionary<string, TipOfTheDay> levelNameToTip;

        /// <summary>
        /// Lists rather than dictionaries, so nothing here stops a key from appearing twice.
        /// </summary>
        public static List<KeyValuePair<string, string>> styleKVPs;
        public static List<KeyValuePair<string, float>> freshnessKVPs;

        /// <summary>
        /// Loads the bundle from disk, then blocks on the Addressables load through
        /// WaitForCompletion, so the call stalls until both are in memory. Both components are read
        /// from the one loaded GameObject, and a missing component leaves its field null.
        /// </summary>
        public static void InitWeps(string bundlePath)
        {
            coreBundle = AssetBundle.LoadFromFile(bundlePath);
            coreBundle.hideFlags = HideFlags.DontUnloadUnusedAsset;
            GameObject rs = Addressables.LoadAssetAsync<GameObject>("ProjectProphet.Resources").WaitForCompletion();
            resources = rs.GetComponent<ProphetResources>();
            terminal = rs.GetComponent<Behaviours.CustomTerminal>();
            
            newShopPrefab = coreBundle.LoadAsset<GameObject>(Utils.BundleProjectPath + "/NewShop.prefab");
        }

        /// <summary>
        /// Rebuilds all three tables, then walks each type whose namespace equals the addons
        /// namespace exactly, so types in nested namespaces are skipped.
        /// </summary>
        public static void InitStageAddons()
        {
            levelNumberToAddon = new Dictionary<int, StageAddon>();
            levelNumberToTip = new Dictionary<int, TipOfTheDay>();
            levelNameToTip = new Dictionary<string, TipOfTheDay>();

            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (var type in assembly.GetTypes())
            {
                if(type.Namespace != StageAddonsNamespace)
                {
                    continue;
                }

                // GetMethods with no flags returns only public methods, both static and instance,
                // so a non-public method marked StageAddon is never registered.
                MethodInfo[] methods = type.GetMethods();
                foreach (MethodInfo info in methods)
                {
                    StageAddon ad = info.GetCustomAttribute<StageAddon>();
                    
                    if (ad != null)
                    {
                        Utils.Log($"Found method {info.Name} in class {info.DeclaringType.Name} with level name of {ad.stage}");
                        // Dictionary.Add throws when two methods claim the same stage, which
                        // aborts the scan and leaves the tables partly filled.
                        ad.SetMethodInfo(info);
                        levelNumberToAddon.Add(ad.stage, ad);
                    }
                }

                FieldInfo[] fields = type.GetFields();
                foreach (var info in fields)
                {
                    TipOfTheDay tot = info.GetCustomAttribute<TipOfTheDay>();
                    if (tot != null)
                    {
                        tot.SetFieldInfo(info);
                        Utils.Log($"Found field {info.Name} in class {info.DeclaringType.Name} with level name of {tot.stage}");

                        // Duplicate stage numbers or duplicate scene names also throw from Add.
                        if (string.IsNullOrEmpty(tot.sceneOverride))
                            levelNumberToTip.Add(tot.stage, tot);
                        else levelNameToTip.Add(tot.sceneOverride, tot);
                    }
                }

            }
        }

        /// <summary>
        /// Rebuilds both lists on each call. Some display texts carry rich-text color tags.
        /// </summary>
        public static void InitStyleKVPs()
        {
            styleKVPs = new List<KeyValuePair<string, string>>();

            styleKVPs.Add(new KeyValuePair<string, string>("gabriel.divineslice", "DIVINE SLICE"));
            styleKVPs.Add(new KeyValuePair<string, string>("gabriel.criticalslice", "CRITICAL SLICE"));
            styleKVPs.Add(new KeyValuePair<string, string>("gabriel.icespike", "GLITTERFREEZE"));
            styleKVPs.Add(new KeyValuePair<string, string>("gabriel.inlight", "UNDER THE LIGHT"));
            styleKVPs.Add(new KeyValuePair<string, string>("gabriel.blur", "<color=#00ffffff>BLUR</color>"));
            styleKVPs.Add(new KeyValuePair<string, string>("gabriel.afterburn", "<color=#00ffffff>AFTERBURNER</color>"));
            styleKVPs.Add(new KeyValuePair<string, string>("gabriel.axe", "<color=#00ffffff>CHUNGUS'D</color>"));

            styleKVPs.Add(new KeyValuePair<string, string>("justice.hit", string.Empty));
            styleKVPs.Add(new KeyValuePair<string, string>("justice.pierce", string.Empty));
            styleKVPs.Add(new KeyValuePair<string, string>("magicred.smoke", string.Empty));
            
            styleKVPs.Add(new KeyValuePair<string, string>("gabriel.iceleech", string.Empty));
            styleKVPs.Add(new KeyValuePair<string, string>("gabriel.splenda", string.Empty));
            styleKVPs.Add(new KeyValuePair<string, string>("gabriel.ice", string.Empty));


            // Every key here also appears in styleKVPs, but not every style key has a freshness
            // value.
            freshnessKVPs = new List<KeyValuePair<string, float>>();
            freshnessKVPs.Add(new KeyValuePair<string, float>("justice.hit", 0.35f));
            freshnessKVPs.Add(new KeyValuePair<string, float>("justice.pierce", 0.9f));
            freshnessKVPs.Add(new KeyValuePair<string, float>("gabriel.inlight", 1.4f));
            freshnessKVPs.Add(new KeyValuePair<string, float>("gabriel.splenda", 1.1f));
            freshnessKVPs.Add(new KeyValuePair<string, float>("magicred.smoke", 0.1f));
            freshnessKVPs.Add(new KeyValuePair<string, float>("gabriel.ice", 0.4f));
            freshnessKVPs.Add(new KeyValuePair<string, float>("gabriel.icespike", 0.7f));
            freshnessKVPs.Add(new KeyValuePair<string, float>("gabriel.iceleech", 0.25f));
        }
    }

    [Serializable]
    public class ProphetProgress
    {
        public bool wrathSwitch1;
        public bool wrathSwitch2;
        public bool wrathSwitch3;
    }
}
