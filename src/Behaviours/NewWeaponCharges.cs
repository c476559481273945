/*
 * Keeps every weapon charge as a static value, so all weapon instances read and spend the same
 * pool. Charge moves each value toward its max by one shared amount, and MaxCharge, called from
 * Start, fills them all. The crossbow 1S value also plays a sound once, when it first becomes
 * full.
 */
using UnityEngine;

namespace ProjectProphet.Behaviours
{
    public class NewWeaponCharges : MonoSingleton<NewWeaponCharges>
    {
        public GameObject crossbow1SChargeSound;

        public static float sword1SMax = 5;
        /// <summary>
        /// Static initializers run in textual order, so sword1SMax (5) is already set here; the
        /// same holds for crossbow0SMax feeding crossbow0SCharge.
        /// </summary>
        public static float sword1SCharge = sword1SMax;

        public static float crossbow0SDivisor = 6;
        public static float crossbow0SMax = 12;
        public static float crossbow0SCharge = crossbow0SMax;

        public static float crossbow1SCharge = crossbow1SMax;

        /// <summary>
        /// Records that the full state was already announced, so the sound plays once per refill
        /// rather than on every Charge call.
        /// </summary>
        private static bool crossbow1SCharged;

        public static float sword0Charge;
        public static float sword0Exhaust;

        public static float sword1Charge;

        public static float swordMax;

        public static float crossbow0Charge;

        public static float crossbow1Charge;

        public const float crossbowMax = .5f;

        public const float crossbow1SMax = 9f;

        public new void Start()
        {
            MaxCharge();
        }

        public static void Charge(float amount)
        {
            if (MonoSingleton<NewMovement>.Instance.gc.onGround)
                sword0Exhaust = -1;

            if (sword0Charge < swordMax)
            {
                sword0Charge = Mathf.MoveTowards(sword0Charge, swordMax, amount);
            }

            if (sword1Charge < swordMax)
            {
                sword1Charge = Mathf.MoveTowards(sword1Charge, swordMax, amount);
            }

            if (sword1SCharge < sword1SMax)
            {
                sword1SCharge = Mathf.MoveTowards(sword1SCharge, sword1SMax, amount);
            }

            // MoveTowards stops exactly at the max, and a value already at or above its max is
            // left alone. For example, crossbow0Charge at -0.7 with amount 0.1 becomes -0.6.
            if (crossbow0Charge < crossbowMax)
            {
                crossbow0Charge = Mathf.MoveTowards(crossbow0Charge, crossbowMax, amount);
            }

            if (crossbow1Charge < crossbowMax)
            {
                crossbow1Charge = Mathf.MoveTowards(crossbow1Charge, crossbowMax, amount);
            }

            if (crossbow0SCharge < crossbow0SMax)
            {
                crossbow0SCharge = Mathf.MoveTowards(crossbow0SCharge, crossbow0SMax, amount);
            }

            if (crossbow1SCharge < crossbow1SMax)
            {
                crossbow1SCharge = Mathf.MoveTowards(crossbow1SCharge, crossbow1SMax, amount);
            }

            // The flag turns true even when no sound plays because NewMovement is not activated,
            // so a refill finished during that time stays silent.
            if (!crossbow1SCharged && crossbow1SCharge >= crossbow1SMax)
            {
                crossbow1SCharged = true;
                if (MonoSingleton<NewMovement>.Instance.activated)
                {
                    Instantiate(MonoSingleton<NewWeaponCharges>.Instance.crossbow1SChargeSound);
                }
            }
            else if (crossbow1SCharged && crossbow1SCharge < crossbow1SMax)
            {
                crossbow1SCharged = false;
            }
        }

        public static void MaxCharge()
        {
            sword0Charge = swordMax;
            sword1Charge = swordMax;
            sword1SCharge = sword1SMax;
        
            crossbow0Charge = crossbowMax;
            crossbow1Charge = crossbowMax;
            crossbow0SCharge = crossbow0SMax;
            crossbow1SCharge = crossbow1SMax;
        }
    }
}
