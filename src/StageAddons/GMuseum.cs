/*
 * Instantiates the stage prefab named "m" and keeps no reference to the result.
 */
using UnityEngine;

namespace ProjectProphet.StageAddons
{
    public static class GMuseum
    {
        public static void RollCredits()
        {
            Utils.LoadAndInstantiateStage("m");
        }
    }
}
