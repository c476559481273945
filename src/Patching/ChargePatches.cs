using HarmonyLib;
using ProjectProphet.Behaviours;

namespace ProjectProphet.Patching
{
    /// <summary>
    /// Joins the new weapons' meters to the game's own charge meter.
    /// </summary>
    public class ChargePatches
    {
        [HarmonyPatch(typeof(WeaponCharges), nameof(WeaponCharges.Charge))]
        [HarmonyPostfix]
        private static void Charge(float amount)
        {
            NewWeaponCharges.Charge(amount);
        }

        [HarmonyPatch(typeof(WeaponCharges), nameof(WeaponCharges.MaxCharge))]
        [HarmonyPostfix]
        private static void MaxCharge()
        {
            NewWeaponCharges.MaxCharge();
        }
    }
}
