/*
 * Adds the mod's terminal contents and weapon colours to the shop and colour controller after each
 * has started, but only while the special mode is on. It also merges the mod's style names and
 * freshness values into the style meter's tables.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace ProjectProphet.Patching
{
    public class TerminalPatches
    {
        [HarmonyPatch(typeof(ShopZone), "Start")]
        [HarmonyPostfix]
        private static void ApplyTerminal(ShopZone __instance)
        {
            if (ProjectProphet.gabeOn)
                MetaDatabase.terminal.Apply(__instance);
        }

        [HarmonyPatch(typeof(GunColorController), "Start")]
        [HarmonyPostfix]
        private static void ApplyTerminalColors(GunColorController __instance)
        {
            if (ProjectProphet.gabeOn)
                MetaDatabase.terminal.ApplyColors(__instance);
        }

        // Style names and freshness values are added in both modes.
        [HarmonyPatch(typeof(StyleHUD), "Start")]
        [HarmonyPostfix]
        private static void AddStyleNames(StyleHUD __instance)
        {
            foreach (KeyValuePair<string, string> kvp in MetaDatabase.styleKVPs)
            {
                // Indexer assignment replaces an entry the game already has under the same key
                // instead of throwing as Add would.
                __instance.displayNames[kvp.Key] = kvp.Value;
            }
            foreach (KeyValuePair<string, float> kvp in MetaDatabase.freshnessKVPs)
            {
                __instance.freshnessValues[kvp.Key] = kvp.Value;
            }
        }
    }
}
