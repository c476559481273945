// Stand-in for two members of the mod loader's fork of Harmony, spelled as the mod calls them; both hand on to the
// real Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyForkExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();

        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
