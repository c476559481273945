/*
 * Drives a three-variation crossbow whose charges are statics on NewWeaponCharges. Update fires a
 * normal stake while Fire1 is held and the gun is ready, then runs the routine for the current
 * variation. Variation 0 spends secondary charge, shown by rotating the matches, on a charged
 * stake; variation 1 winds up and releases an ice stake; variation 2 has only the normal shot.
 * Every fire method clears gunReady, and only ReadyGun sets it again.
 */
using UnityEngine;

namespace ProjectProphet.Behaviours
{
    public class Crossbow : MonoBehaviour
    {
        private CameraController cc;
        private GunControl gc;
        private InputManager input;
        private WeaponIdentifier wid;
        private WeaponPos wpos;
        private AudioSource src;
        private StyleHUD shud;
        private CameraFrustumTargeter targeter;

        private Animator anim;
        public int variation;
        public GameObject clipShoot;
        public GameObject clipSpecialShoot;
        public GameObject clipLoad;
        public GameObject stakePrefab;
        public GameObject stakeChargedPrefab;

        public GameObject clipSecondaryCharged;

        public ParticleSystem smoke;

        public MeshRenderer frost;
        public MeshRenderer frostBG;
        public Transform[] matches;
        public AnimationCurve matchCurve;

        public GameObject flash;
        public Transform flashPoint;
        /// <summary>
        /// Stored into secondaryCharge after a charged shot; Var0Update drains it at one unit per
        /// second, so the cooldown lasts half a second.
        /// </summary>
        private float secondary0Cooldown = .5f;

        private bool gunReady;

        /// <summary>
        /// The ice wind-up climbs toward this at one unit per second, so full speed takes half a
        /// second.
        /// </summary>
        private float secondaryChargeTime = .5f;

        /// <summary>
        /// Any other variation reads as 0, which is always below crossbowMax, so OnEnable plays the
        /// reload for it on every enable.
        /// </summary>
        private float GetCharge()
        {
            if (variation == 0)
                return NewWeaponCharges.crossbow0Charge;
            else if (variation == 1)
                return NewWeaponCharges.crossbow1Charge;
            else
                return 0;
        }

        public void Start()
        {
            GetRefs();
        }

        private void GetRefs()
        {
            input = MonoSingleton<InputManager>.Instance;
            wid = GetComponent<WeaponIdentifier>();
            src = GetComponent<AudioSource>();
            cc = MonoSingleton<CameraController>.Instance;
            gc = GetComponentInParent<GunControl>();
            shud = GetComponent<StyleHUD>();
            wpos = GetComponent<WeaponPos>();
            targeter = MonoSingleton<CameraFrustumTargeter>.Instance;
            anim = GetComponent<Animator>();
        }

        const string weaponId = "crossbow";
        private bool playedCharge;

        const string FILL = "_Fill";

        public void OnEnable()
        {
            // OnEnable can run before Start on first activation, so references are fetched here if
            // they are still missing.
            if (anim == null)
                GetRefs();
            if (GetCharge() < NewWeaponCharges.crossbowMax)
            {
                anim.CrossFade("CrossbowReload", 0);
            }

            // Clearing secondaryCharge drops any cooldown or wind-up left over from before the
            // weapon was put away.
            gunReady = false;
            secondaryCharge = 0;

            src.Stop();

            if (variation == 0)
            {
                // The secondary charge may have changed while the weapon was away, so the next
                // beep threshold is recomputed.
                SetChargeCeil();

                smoke.gameObject.SetActive(true);
                smoke.Stop();
            }
        }

        public void Update()
        {
            // secondaryCharge must be exactly 0, which blocks primary fire during a variation 0
            // cooldown or a variation 1 wind-up.
            if (MonoSingleton<InputManager>.Instance.InputSource.Fire1.IsPressed && gc.activated && gunReady && secondaryCharge == 0)
            {
                if (!wid || wid.delay == 0)
                {
                    FireStake();
                }
                else
                {
                    // gunReady stays true until the scheduled FireStake actually runs.
                    Invoke("FireStake", wid.delay);
                }
            }

            switch (variation)
            {
                case 0:
                    Var0Update();
                    break;

                case 1:
                    Var1Update();
                    break;

                case 2:
                    break;
            }
        }

        private void Var1Update()
        {
            frost.material.SetFloat(FILL, NewWeaponCharges.crossbow1SCharge / NewWeaponCharges.crossbow1SMax);

            // Fires on releasing Fire2, or on pressing Fire1 while Fire2 is held, and only with
            // the ice charge full.
            bool hasAltFire = (MonoSingleton<InputManager>.Instance.InputSource.Fire2.WasCanceledThisFrame || (MonoSingleton<InputManager>.Instance.InputSource.Fire1.WasPerformedThisFrame && MonoSingleton<InputManager>.Instance.InputSource.Fire2.IsPressed)) && (gc.activated && variation == 1 && NewWeaponCharges.crossbow1SCharge >= NewWeaponCharges.crossbow1SMax);
            if (hasAltFire)
            {
                if (!wid || wid.delay == 0)
                {
                    src.Stop();
                    FireIceStake();
                }
                else
                {
                    Invoke("FireIceStake", wid.delay);
                }
            }

            // During a wind-up the weapon jitters by up to 0.05 units at full wind-up (0.5 * 0.1),
            // and the fill runs backward: 0.5 at secondaryCharge 0.25, and 0 at 0.5.
            if (secondaryCharge > 0 && NewWeaponCharges.crossbow1SCharge >= NewWeaponCharges.crossbow1SMax)
            {
                transform.localPosition = wpos.currentDefault + (Random.insideUnitSphere * secondaryCharge * .1f);

                frost.material.SetFloat(FILL, -(secondaryCharge / secondaryChargeTime) + 1);
            }
            else
                frost.material.SetFloat(FILL, NewWeaponCharges.crossbow1SCharge / NewWeaponCharges.crossbow1SMax);

            if (MonoSingleton<InputManager>.Instance.InputSource.Fire2.IsPressed && gc.activated && NewWeaponCharges.crossbow1SMax == NewWeaponCharges.crossbow1SCharge)
            {
                if (!src.isPlaying)
                    src.Play();
                // Pitch and volume rise with the wind-up, reaching 1.25 and 0.85 at
                // secondaryCharge 0.5.
                src.pitch = secondaryCharge * 2.5f;
                src.volume = secondaryCharge * 1.7f;
                secondaryCharge = Mathf.MoveTowards(secondaryCharge, secondaryChargeTime, Time.deltaTime);
            }
        }

        /// <summary>
        /// Rounds the secondary charge down to a multiple of 3 and adds one divisor. After a
        /// charged shot from 12, charge 6 gives 6 / 3 = 2, times 3 is 6, plus 6 is 12, so the next
        /// beep plays on refilling to 12.
        /// </summary>
        private void SetChargeCeil()
        {
            var newDivisor = NewWeaponCharges.crossbow0SCharge;
            newDivisor /= 3;
            newDivisor = Mathf.FloorToInt(newDivisor) * 3;
            newDivisor += NewWeaponCharges.crossbow0SDivisor;
            chargeCeil = Mathf.Floor(newDivisor);
        }

        float chargeCeil;

        /// <summary>
        /// In variation 0 this is the charged-shot cooldown counting down; in variation 1 it is the
        /// ice wind-up counting up.
        /// </summary>
        private float secondaryCharge;

        private void Var0Update()
        {
            // Each match shows one divisor-wide slice of the secondary charge: with divisor 6 and
            // charge 9, match 0 is full and match 1 is half, before the curve. InverseLerp clamps
            // to 0..1, and the match turns from 112 degrees to 0 as it fills.
            for (int i = 0; i < matches.Length; i++)
            {
                float start = i * NewWeaponCharges.crossbow0SDivisor;
                float end = start + NewWeaponCharges.crossbow0SDivisor;

                float lerped = Mathf.InverseLerp(start, end, NewWeaponCharges.crossbow0SCharge);
                //More human feeling filling
                lerped = matchCurve.Evaluate(lerped);

                matches[i].localRotation = Quaternion.Euler(Mathf.Lerp(112, 0, lerped), 0, 0);
            }

            // Past the threshold a beep spawns, pitched by fullness (12 / 12 = 1 at full), and the
            // threshold moves one divisor on, so charge 12 sets it to 18.
            if (NewWeaponCharges.crossbow0SCharge >= chargeCeil)
            {
                chargeCeil = Mathf.Floor(NewWeaponCharges.crossbow0SCharge + NewWeaponCharges.crossbow0SDivisor);
                AudioSource chargedBeep = Instantiate(clipSecondaryCharged).GetComponent<AudioSource>();
                chargedBeep.pitch = NewWeaponCharges.crossbow0SCharge / NewWeaponCharges.crossbow0SMax;
            }

            // Needs Fire2 pressed this frame, the cooldown over, and the primary charge exactly at
            // crossbowMax.
            bool hasAltFire = MonoSingleton<InputManager>.Instance.InputSource.Fire2.WasPerformedThisFrame && gc.activated && secondaryCharge <= 0 && variation == 0 && NewWeaponCharges.crossbowMax == NewWeaponCharges.crossbow0Charge;
            if (hasAltFire)
            {
                if (!ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown)
                {
                    // A shot costs one divisor of secondary charge; below that the method returns
                    // early, which also skips the cooldown drain for that frame.
                    if (NewWeaponCharges.crossbow0SCharge < NewWeaponCharges.crossbow0SDivisor)
                        return;

                    NewWeaponCharges.crossbow0SCharge -= NewWeaponCharges.crossbow0SDivisor;
                    SetChargeCeil();
                }


                if (!wid || wid.delay == 0)
                {
                    smoke.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    src.Stop();
                    secondaryCharge = secondary0Cooldown;
                    FireChargedStake();
                }
                else
                {
                    Invoke("FireChargedStake", wid.delay);
                }
            }

            secondaryCharge = Mathf.MoveTowards(secondaryCharge, 0, Time.deltaTime);
        }

        public void ReadyGun() => gunReady = true;

        public void FireStake()
        {
            gunReady = false;

            if (variation == 0)
                NewWeaponCharges.crossbow0Charge = 0;
            else if (variation == 1)
                NewWeaponCharges.crossbow1Charge = 0;

            Instantiate(clipShoot);
            CustomizedStakeFire(stakePrefab, 300, "CrossbowFire");
        }

        public void ReloadSound()
        {
            Instantiate(clipLoad);
        }

        /// <summary>
        /// The projectile takes the camera's position and rotation, so the LookAt afterwards turns
        /// only the weapon model toward an auto-aimed target, not the shot. weaponType becomes the
        /// id plus the variation, such as crossbow0.
        /// </summary>
        public GameObject CustomizedStakeFire(GameObject prefab, float speed, string animation)
        {
            anim.Play(animation);
            Instantiate(flash, flashPoint.position, flashPoint.rotation, flashPoint.parent);

            var fired = Instantiate(prefab, cc.transform.position, cc.transform.rotation);
            Nail projectile = fired.GetComponent<Nail>();
            projectile.weaponType = weaponId + variation.ToString();
            projectile.sourceWeapon = gc.currentWeapon;
            Rigidbody rb = fired.GetComponent<Rigidbody>();
            rb.velocity = fired.transform.forward * speed;

            cc.CameraShake(.5f);

            if (targeter.CurrentTarget && targeter.IsAutoAimed)
            {
                gameObject.transform.LookAt(targeter.CurrentTarget.bounds.center);
            }

            return fired;
        }

        public void FireChargedStake()
        {
            gunReady = false;
            // Starting below zero lengthens the refill: Charge must add 1.2 to reach crossbowMax,
            // against 0.5 after a normal shot.
            NewWeaponCharges.crossbow0Charge = -.7f;

            Instantiate(clipSpecialShoot);
            CustomizedStakeFire(stakeChargedPrefab, 200, "CrossbowSFire");
        }

        public void FireIceStake()
        {
            // While the special-fire animation is playing on layer 0, another ice shot is refused.
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("CrossbowSFire"))
                return;

            NewWeaponCharges.crossbow1SCharge = 0;
            gunReady = false;
            NewWeaponCharges.crossbow1Charge = 0;

            Instantiate(clipSpecialShoot);
            anim.Play("CrossbowSFire");

            var fired = Instantiate(stakeChargedPrefab, cc.transform.position, cc.transform.rotation);
            StakeShard projectile = fired.GetComponent<StakeShard>();

            projectile.weaponType = weaponId + variation.ToString();
            projectile.sourceWeapon = gc.currentWeapon;
            Rigidbody rb = fired.GetComponent<Rigidbody>();
            // Speed scales with the wind-up: at secondaryCharge 0.25 the shard leaves at 300 * 0.5
            // = 150, and at full wind-up at 300.
            float speedPercentage = (secondaryCharge / secondaryChargeTime);
            rb.velocity = (fired.transform.forward * (300 * speedPercentage));

            secondaryCharge = 0;

            cc.CameraShake(1);
        }
    }
}
