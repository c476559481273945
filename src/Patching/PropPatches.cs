/*
 * Sends game calls made on base classes to the mod's subclasses through Harmony. Each patch first
 * checks whether the instance is one of the mod's types and otherwise leaves the game's method
 * alone. For the mod's types, prefixes that return false skip the original method, so only the
 * replacement runs. Postfixes run the mod's step after the original has finished.
 */
using HarmonyLib;
using UnityEngine;
using ProjectProphet.Behaviours;
using ProjectProphet.Behaviours.Props;

namespace ProjectProphet.Patching
{
    /// <summary>
    /// Hands the game's calls on projectiles, nails, harpoons, cannonballs and enemies to the mod's subclasses.
    /// </summary>
    public class PropPatches
    {
        [HarmonyPatch(typeof(Projectile), "OnTriggerEnter")]
        [HarmonyPrefix]
        private static bool SwordBeamCollide(Projectile __instance, Collider other)
        {
            // Returning true lets ordinary projectiles use the game's collision code; for a sword
            // beam, false skips it so NewCollide alone handles the hit.
            if (!(__instance is SwordBeam beam))
                return true;
            beam.NewCollide(other);
            return false;
        }

        [HarmonyPatch(typeof(Projectile), "Update")]
        [HarmonyPostfix]
        private static void SwordBeamUpdate(Projectile __instance)
        {
            if (__instance is SwordBeam beam)
                beam.NewUpdate();
        }

        [HarmonyPatch(typeof(Nail), "FixedUpdate")]
        [HarmonyPostfix]
        private static void StakeFixedUpdate(Nail __instance)
        {
            // Because this is a postfix, the nail's own FixedUpdate has already run before the
            // stake's step.
            if (__instance is Stake stake)
                stake.OnFixedUpdate();
        }

        [HarmonyPatch(typeof(Harpoon), nameof(Harpoon.Punched))]
        [HarmonyPrefix]
        private static bool StakeShardPunched(Harpoon __instance)
        {
            if (!(__instance is StakeShard shard))
                return true;
            shard.NewPunched();
            return false;
        }

        [HarmonyPatch(typeof(Cannonball), nameof(Cannonball.Launch))]
        [HarmonyPrefix]
        private static bool StakeSpinningLaunch(Cannonball __instance)
        {
            if (!(__instance is StakeSpinning spinning))
                return true;
            spinning.NewLaunch();
            return false;
        }

        // The damage dealt is the drone's multiplier.
        [HarmonyPatch(typeof(EnemyIdentifier), nameof(EnemyIdentifier.DeliverDamage))]
        [HarmonyPostfix]
        private static void DroneHurt(EnemyIdentifier __instance, Vector3 force, float multiplier)
        {
            // This runs after every DeliverDamage call, so enemies without a drone component are
            // filtered out here by the Unity null check.
            MaliciousDrone drone = __instance.GetComponent<MaliciousDrone>();
            if (drone)
                drone.GetHurt(force, multiplier);
        }
    }
}
