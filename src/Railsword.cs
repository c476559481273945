/*
 * Runs a sword weapon with two variations. In both, holding primary fire while the shared
 * NewWeaponCharges sword charge is full swings: a melee sphere check plus a fan of three
 * projectiles. Secondary fire in variation 0 launches a short dash along the camera; in variation
 * 1 it starts a charge that can be raised twice and releases as a projectile burst or, at full
 * level, a blast. Update polls input each frame, and charging, splendorCharging, chargeTime and
 * splendorChargeMag carry state between frames and the burst coroutine.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using ProjectProphet.Behaviours;

namespace ProjectProphet
{
    [Serializable]
    public class Railsword : MonoBehaviour
    {
        /// <summary>
        /// Set to whichever instance was enabled most recently.
        /// </summary>
        public static Railsword inst;
        public LayerMask ignoreEnemyTrigger;
        public int variation;
        /// <summary>
        /// chargeAnti, chargeAntiRate and chargeAntiLimit feed AddHardDamage: a one-off amount when
        /// a dash starts, an amount per second during the dash, and the cap that neither may push
        /// antiHp past.
        /// </summary>
        public float chargeAnti;
        public float chargeAntiRate;
        public float chargeAntiLimit;
        public Transform shootPoint;
        public GameObject swingSound;
        public GameObject swingHitSound;
        public GameObject splendorChargeSound;
        public GameObject splendorOuttaJuiceSound;
        public GameObject splendorGotJuiceSound;
        public GameObject splendorBlast;
        public Image splendorChargeBackground;
        public Image splendorChargeBar;
        public SpriteRenderer splendorChargeSprite;
        private InputManager inman;
        public WeaponIdentifier wid;
        private float gotWidDelay;

        private AudioSource aud;
        private CameraController cc;

        private StyleHUD shud;

        private Camera cam;

        private GunControl gc;
        private Animator anim;
        private SkinnedMeshRenderer smr;
        private WeaponCharges wc;
        private WeaponPos wpos;
        private WeaponIcon wicon;
        private bool zooming;
        /// <summary>
        /// Guards GetStuff so the lookups run once, whichever of OnEnable or Start reaches it
        /// first.
        /// </summary>
        private bool gotStuff;
        private CameraFrustumTargeter targeter;

        /// <summary>
        /// Copied into NewWeaponCharges.swordMax on every enable; under the no-cooldown cheat it is
        /// also the lockout between swings.
        /// </summary>
        public float maxSwingCooldown = 0.3f;
        private LayerMask enemyMask;
        private LayerMask environmentMask;

        private TrailRenderer trail;
        /// <summary>
        /// Dash speed captured in StartCharge, never below 200.
        /// </summary>
        private float chargeMag;

        /// <summary>
        /// Seconds a variation 1 charge waits after its last pump before it releases by itself.
        /// </summary>
        private float splendorChargeDelay = 0.71f;
        private float chargeDashCost = 1.5f;

        private int swingCt = 0;

        /// <summary>
        /// Angle in degrees between the centre projectile and each side projectile of a swing.
        /// </summary>
        private float spread = 20;
       
        public float swingLength = 5;

        public float swingDamage;
        public GameObject swingProjectile;
        public int projectileCount;

        private const string FILL = "_Fill";

        /// <summary>
        /// In variation 0 this means a dash is running. In variation 1 it means a charge is being
        /// released, which blocks new charges and primary swings until the release ends.
        /// </summary>
        private bool charging;
        private bool splendorCharging;
        /// <summary>
        /// Pumps beyond the first on the current variation 1 charge, from 0 to 2; it sets the
        /// strength of the release.
        /// </summary>
        private int splendorChargeMag;
        /// <summary>
        /// Counts the dash down in variation 0, and counts up toward splendorChargeDelay in
        /// variation 1.
        /// </summary>
        private float chargeTime;

        /// <summary>
        /// Under the no-cooldown cheat this is set on each swing and cleared by RefreshNoWc after
        /// maxSwingCooldown seconds.
        /// </summary>
        private bool nowcblock; //no weapon cooldown block

        private void Awake()
        {
            if (gotStuff)
                return;

            wid = gameObject.GetComponent<WeaponIdentifier>();
            wicon = gameObject.GetComponent<WeaponIcon>();
            trail = GetComponentInChildren<TrailRenderer>();
        }

        /// <summary>
        /// Unity calls OnEnable before Start on an enabled component, so by this point OnEnable has
        /// normally run GetStuff already and this returns.
        /// </summary>
        private void Start()
        {
            if (gotStuff)
                return;

            gotStuff = true;
            GetStuff();
        }

        private string quickdraw = "ultrakill.quickdraw";
        /// <summary>
        /// Enemies already damaged by the current swing or dash. SwingSuccess skips any enemy
        /// listed here, and the list is cleared when a new swing or dash begins.
        /// </summary>
        private List<EnemyIdentifier> targetsThisSwing = new List<EnemyIdentifier>();

        private void OnEnable()
        {
            // Publishes this sword's cooldown to the shared charge tracker on each draw and resets
            // dash state left from the last draw.
            NewWeaponCharges.swordMax = maxSwingCooldown;
            inst = this;
            charging = false;
            chargeTime = 0;

            if (!gotStuff)
            {
                gotStuff = true;
                GetStuff();
            }

            nowcblock = false;
        }

        /// <summary>
        /// Clears every charge state when the weapon is put away, so no dash or variation 1 charge
        /// resumes on the next draw, and snaps the model back to its default position.
        /// </summary>
        private void OnDisable()
        {
            if (wc == null)
                wc = GetComponentInParent<WeaponCharges>();
            if (wpos != null)
                transform.localPosition = wpos.currentDefault;

            splendorCharging = false;
            charging = false;//charging just stopped bc you switched
            chargeTime = 0;
            if (splendorChargeSprite)
                splendorChargeSprite.enabled = false;
            splendorChargeMag = 0;

            if (!zooming)
                return;

            zooming = false;
            cc.StopZoom();
        }

        private void Update()
        {
            PlayerInput pi = MonoSingleton<InputManager>.Instance.InputSource;

            // Swinging needs the shared sword charge at or above swordMax. Under the no-cooldown
            // cheat nowcblock replaces that test, so swings are spaced by maxSwingCooldown
            // instead.
            bool chargeCheck = !(NewWeaponCharges.sword0Charge < NewWeaponCharges.swordMax);
            if (ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown)
                chargeCheck = !nowcblock;

            // IsPressed is used rather than WasPerformedThisFrame, so holding primary fire keeps
            // swinging each time the charge refills. A variation 1 charge that is building or
            // releasing refuses the swing, and a running variation 0 dash is ended first.
            if (pi.Fire1.IsPressed && gc.activated && chargeCheck && !splendorCharging && (variation != 1 || !charging))
            {
                targetsThisSwing.Clear();
                lastChargeEid = null;
                if (charging)
                    EndCharge();
                if (wid == null || wid.delay == 0)
                {
                    Swing();
                }
                else
                {
                    // A nonzero weapon delay defers the swing by that many seconds through Invoke
                    // by method name.
                    Invoke("Swing", wid.delay);
                }

                if (ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown)
                {
                    nowcblock = true;
                    Invoke(nameof(RefreshNoWc), maxSwingCooldown);
                }
            }


            switch (variation)
            {
                case 0:
                    if (charging)
                    {
                        // Jumping, sliding or dodging ends the dash.
                        if (pi.Jump.IsPressed || pi.Slide.IsPressed || pi.Dodge.IsPressed)
                        {
                            EndCharge();
                            chargeTime = 0;
                        }
                        else
                        {
                            ChargeChecks();
                        }
                    }


                    // A dash cannot start while jump, slide or dodge is held, matching the cancel
                    // inputs above. EndCharge and OnEnable leave chargeTime at 0, so the
                    // subtraction takes it to zero or below and the dash starts this same frame.
                    if (pi.Fire2.WasPerformedThisFrame && gc.activated && !charging)
                    {
                        if (!pi.Jump.IsPressed && !pi.Slide.IsPressed && !pi.Dodge.IsPressed)
                        {
                            targetsThisSwing.Clear();
                            chargeTime -= Time.deltaTime;
                            if (chargeTime <= 0)
                            {
                                StartCharge();
                            }
                        }
                    }

                    break;
                case 1:
                    // Shows the special charge as a fraction, for example 3 of 4 gives a fill of
                    // 0.75. A full charge uses the variation colour; anything less is darkened a
                    // quarter of the way toward black.
                    splendorChargeBar.fillAmount = NewWeaponCharges.sword1SCharge / NewWeaponCharges.sword1SMax;
                    Color baseColor = MonoSingleton<ColorBlindSettings>.Instance.variationColors[variation];
                    if (NewWeaponCharges.sword1SCharge == NewWeaponCharges.sword1SMax)
                        splendorChargeBar.color = baseColor;
                    else
                    {
                        splendorChargeBar.color = Color.Lerp(baseColor, Color.black, 0.25f);
                    }


                    if (splendorCharging)
                    {
                        // At level 0 a pump needs the charge held for over 0.3 s; after the first
                        // extra pump, pumping has no wait.
                        bool canPump = (splendorChargeMag == 0 && chargeTime > 0.3f) || splendorChargeMag != 0;
                        // Primary fire releases the charge early at its current level. Setting
                        // charging first stops the timer below from releasing it again.
                        if (pi.Fire1.WasPerformedThisFrame && canPump)
                        {
                            charging = true;
                            EndJudgementCut();
                        }

                        AnimatorStateInfo asi = anim.GetCurrentAnimatorStateInfo(0);
                        // A pump comes from a fresh secondary press, or from holding secondary
                        // while the charge animation is past 30% of its cycle. Each pump restarts
                        // the loop animation at 0, so a held button pumps again only once the
                        // animation has advanced.
                        if (pi.Fire2.WasPerformedThisFrame || (asi.IsName("JusticeChargeLoop") || asi.IsName("JusticeCharge")) && asi.normalizedTime > 0.3f && pi.Fire2.IsPressed)
                        {
                            if (splendorChargeMag < 2 && canPump)
                            {
                                // The second extra pump needs a full special charge unless the
                                // no-cooldown cheat is on. Otherwise a fresh press plays the
                                // out-of-juice sound, and break leaves the switch, skipping this
                                // frame's release timer.
                                if (splendorChargeMag == 1 && NewWeaponCharges.sword1SCharge < NewWeaponCharges.sword1SMax && !ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown)
                                {
                                    if (pi.Fire2.WasPerformedThisFrame)
                                        Instantiate(splendorOuttaJuiceSound);
                                    break;
                                }
                                else
                                {
                                    // Each pump resets the release timer and empties the normal
                                    // sword charge, so no swing follows straight after.
                                    chargeTime = 0;

                                    splendorChargeMag++;
                                    NewWeaponCharges.sword0Charge = 0;
                                    PumpJudgement();
                                    anim.Play("JusticeChargeLoop", -1, 0);
                                }
                            }

                        }
                        // MoveTowards stops exactly on splendorChargeDelay, which lets the
                        // equality test match; with no further pumps, the charge releases about
                        // 0.71 s after the last one.
                        chargeTime = Mathf.MoveTowards(chargeTime, splendorChargeDelay, Time.deltaTime);
                        if (chargeTime == splendorChargeDelay && !charging)
                        {
                            charging = true;
                            EndJudgementCut();
                        }
                    }

                    // A new variation 1 charge needs the normal sword charge full and no release
                    // running.
                    if (pi.Fire2.WasPerformedThisFrame && gc.activated && !charging && NewWeaponCharges.sword1Charge == NewWeaponCharges.swordMax)
                    {
                        if (!splendorCharging)
                        {
                            StartJudgement();
                        }
                    }

                    break;
            }
        }

        private void RefreshNoWc()
        {
            nowcblock = false;
        }

        //antiHpHolder
        private void AddHardDamage(float damage)
        {
            // Adds damage only while antiHp stays within chargeAntiLimit; if it would overshoot,
            // antiHp is set to the limit, and if it is already over the limit nothing changes.
            // Example: with a limit of 50, antiHp 45 plus 10 gives 50, and antiHp 60 is left
            // alone.
            if (MonoSingleton<NewMovement>.Instance.antiHp + damage <= chargeAntiLimit)
            {
                MonoSingleton<NewMovement>.Instance.ForceAddAntiHP(damage, true, true, true);
            }
            else if (MonoSingleton<NewMovement>.Instance.antiHp <= chargeAntiLimit)
            {
                MonoSingleton<NewMovement>.Instance.ForceAntiHP(chargeAntiLimit, true, true, true);
            }
        }
        /// <summary>
        /// Camera forward at dash start; the dash keeps this heading even if the camera turns.
        /// </summary>
        Vector3 chargeFwd;
        private const string pierceStyle = "justice.pierce";
        /// <summary>
        /// Last enemy a sphere check hit, so SwingSuccess counts each target once while it stays in
        /// contact; cleared at each new swing and dash.
        /// </summary>
        private EnemyIdentifier lastChargeEid;
        private void StartCharge()
        {
            charging = true;
            anim.Play("HeavySwing", -1, 0);
            Instantiate(swingSound);

            // Outside the cheat, each dash raises sword0Exhaust: from 0 or below it increments,
            // otherwise it doubles, giving 0, 1, 2, 4. ChargeChecks sinks the player faster as it
            // grows.
            if (!ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown)
            {
                if (NewWeaponCharges.sword0Exhaust <= 0)
                    NewWeaponCharges.sword0Exhaust++;
                else NewWeaponCharges.sword0Exhaust *= 2;
            }
            AddHardDamage(chargeAnti);

            lastChargeEid = null;
            chargeTime = 0.8f;
            chargeFwd = cc.transform.forward;
            NewMovement mov = MonoSingleton<NewMovement>.Instance;
            // Current speed times the physics step, raised to at least 200. Example: 40 units/s
            // with a 0.02 step gives 0.8, so 200 is used.
            chargeMag = mov.rb.velocity.magnitude * Time.fixedDeltaTime;
            if (chargeMag < 200)
            {
                chargeMag = 200;
            }


            Vector3 newSpeed = chargeFwd * chargeMag;
            newSpeed.y -= 12;
            mov.rb.velocity = newSpeed;
        }
        private void ChargeChecks()
        {
            // The timer and velocity only update when the weapon has no delay; the hit and glass
            // checks below run either way.
            if (wid == null || wid.delay == 0)
            {
                chargeTime -= Time.deltaTime;
                if (chargeTime <= 0)
                {
                    EndCharge();
                }
                NewMovement mov = MonoSingleton<NewMovement>.Instance;
                // Speed scales with the time left, clamped to 0.2 to 2. Example: chargeMag 200 at
                // chargeTime 0.5 gives 100 x 0.5 = 50 along chargeFwd. Downward speed is 12 per
                // point of exhaust, so exhaust 4 gives a drop of 48.
                Vector3 newSpeed = (chargeFwd * (chargeMag/2)) * Mathf.Clamp(chargeTime, 0.2f, 2f);
                newSpeed.y -= 12 * Mathf.Clamp(NewWeaponCharges.sword0Exhaust, 0f, 999f);
                mov.rb.velocity = newSpeed;
                //Lil something to help during the spin
                AddHardDamage(chargeAntiRate * Time.deltaTime);
            }

            SwingCheck();

            // Probes the environment 4 units ahead, triggers included, first with a ray and then
            // with a sphere of radius 1; any Glass found is shattered.
            if (Physics.Raycast(cc.GetDefaultPos(), cc.transform.forward, out hit, 4, environmentMask, QueryTriggerInteraction.Collide)
                || Physics.SphereCast(cc.GetDefaultPos(), 1f, cc.transform.forward, out hit, 4, environmentMask, QueryTriggerInteraction.Collide))
            {

                Glass gl = hit.transform.gameObject.GetComponent<Glass>();

                if (gl != null)
                {
                    gl.Shatter();
                }
            }
        }

        private void SwingCheck()
        {
            // Casts a sphere of radius 2 over 4 units on the Limb, BigCorpse and Projectile
            // layers, then casts the same sphere on environment layers. If the environment hit is
            // nearer the weapon than the target, the hit is dropped.
            if (Physics.SphereCast(cc.GetDefaultPos(), 2f, cc.transform.forward, out hit, 4, ignoreEnemyTrigger, QueryTriggerInteraction.Collide))
            {
                Utils.Log(hit.collider.gameObject.name);
                bool env = false;

                if (Physics.SphereCast(cc.GetDefaultPos(), 2f, cc.transform.forward, out RaycastHit hit2, 4, environmentMask))
                {
                    if (Vector3.Distance(transform.position, hit.point) > Vector3.Distance(transform.position, hit2.point))
                        env = true;
                }

                if (!env)
                {
                    SwingSuccess(hit.point, hit.transform, 1, 1, true);
                }


            }
        }

        /// <summary>
        /// Clamps the player's speed to 70, so a dash cannot leave them moving at full dash speed.
        /// Under the cheat sword0Exhaust is set to -1, so the next StartCharge raises it only to 0,
        /// adding no extra sinking.
        /// </summary>
        public void EndCharge()
        {
            aud.Stop();
            chargeTime = 0;
            charging = false;
            anim.CrossFade("Idle", 0.5f);
            MonoSingleton<NewMovement>.Instance.rb.velocity = Vector3.ClampMagnitude(MonoSingleton<NewMovement>.Instance.rb.velocity, 70f);

            if (ULTRAKILL.Cheats.NoWeaponCooldown.NoCooldown)
                NewWeaponCharges.sword0Exhaust = -1;
        }

        /// <summary>
        /// Enters the charge and calls PumpJudgement while splendorChargeMag is still 0, so the
        /// charge begins at level 0.
        /// </summary>
        private void StartJudgement()
        {
            splendorCharging = true;
            anim.Play("JusticeCharge", -1, 0);
            PumpJudgement();
        }

        private void PumpJudgement()
        {
            // Pitch and marker opacity show the level: levels 0, 1 and 2 give pitch 1, 1.2 and 1.4
            // and alpha 0.3, 0.5 and 1.
            aud.pitch = 1 + (splendorChargeMag * 0.2f);
            aud.Play();
            splendorChargeSprite.enabled = true;
            Color c = Color.white;
            c.a = 0.3f;
            if (splendorChargeMag == 1)
                c.a = 0.5f;
            else if (splendorChargeMag == 2)
                c.a = 1f;
            splendorChargeSprite.color = c;
        }

        private void LightSwingAnim()
        {
            // Picks the swing clip from the weapon hold position preference; the value 1 uses the
            // middle swing.
            if (MonoSingleton<PrefsManager>.Instance.GetInt("weaponHoldPosition") == 1)
            {
                anim.Play("MiddleSwing", -1, 0);
            }
            else
            {
                anim.Play("SwingLight1", -1, 0);
            }
        }

        private void EndJudgementCut()
        {
            // Below level 2 the charge releases as the burst coroutine. At level 2 it spends the
            // whole special charge on one blast, aimed along the camera forward, and resets all
            // charge state here.
            if (splendorChargeMag != 2)
            {
                StartCoroutine(CoJudgementCut());
            }
            else
            {
                NewWeaponCharges.sword1SCharge = 0;
                Instantiate(swingSound);
                LightSwingAnim();

                splendorCharging = false;

                NewWeaponCharges.sword0Charge = 0;
                splendorChargeMag = 0;

                chargeTime = 0;
                charging = false;
                splendorChargeSprite.enabled = false;
                cc.CameraShake(1);

                GameObject blast = Instantiate(splendorBlast, cc.transform.position, Quaternion.identity);
                blast.transform.up = cc.transform.forward;
                Explosion exp = blast.GetComponentInChildren<Explosion>(true);
                exp.sourceWeapon = gc.currentWeapon;
                exp.hitterWeapon = "gabriel.splendorblast";
            }
        }

        IEnumerator CoJudgementCut()
        {
            // Clears splendorCharging at once so Update stops pumping. charging stays true until
            // the burst ends, which blocks swings and new charges in the meantime.
            splendorCharging = false;
            Vector3 spawnPos = cc.GetDefaultPos();
            spawnPos.y -= 0.6f;
            // The projectile count rises with level: 5, 7 or 9 for levels 0, 1 and 2.
            int projectileCt = 5;
            if (splendorChargeMag == 1)
            {
                projectileCt = 7;
            }
            else if (splendorChargeMag == 2)
            {
                projectileCt = 9;
            }

            // Aim scatter in degrees also rises with level: 15, 30 or 45.
            float intensity = (splendorChargeMag + 1) * 15f;

            for (int i = 0; i < projectileCt; i++)
            {
                // Stops early if the weapon is deactivated mid-burst; the state reset after the
                // loop still runs.
                if (!gc.activated)
                {
                    break;
                }
                LightSwingAnim();
                spawnPos = cc.GetDefaultPos();
                spawnPos.y -= 0.6f;
                // Each shot gets a random offset of up to level x 0.1, doubled sideways, then a
                // random roll about the view axis and yaw and pitch jitter of up to intensity
                // degrees. Level 1 gives up to 0.2 sideways, 0.1 vertically and 30 degrees.
                float posRng = splendorChargeMag * 0.1f;
                Vector3 up = cc.transform.up;
                Vector3 right = cc.transform.right;
                spawnPos += right * UnityEngine.Random.Range(-posRng, posRng) * 2;
                spawnPos += up * UnityEngine.Random.Range(-posRng, posRng);

                Vector3 fwd = cc.transform.forward;
                fwd = Quaternion.AngleAxis(UnityEngine.Random.value * 360f, cc.transform.forward) * fwd;
                fwd = Quaternion.AngleAxis(intensity * UnityEngine.Random.Range(-1f, 1f), up) * fwd;
                fwd = Quaternion.AngleAxis(intensity * UnityEngine.Random.Range(-1f, 1f), right) * fwd;
                // Each burst shot deals 1.2 times swing damage and gains (level + 1) x 30 speed,
                // and shots are spaced 0.03 s apart.
                SpawnProjectile(spawnPos, fwd, 1.2f, (splendorChargeMag + 1) * 30);
                Instantiate(swingSound);
                cc.CameraShake(0.4f);
                yield return new WaitForSeconds(0.03f);
            }


            NewWeaponCharges.sword0Charge = 0;
            splendorChargeMag = 0;
            chargeTime = 0;
            charging = false;
            splendorChargeSprite.enabled = false;

        }

        private void Swing()
        {
            // Empties the shared charge so the next swing waits for a refill, runs the melee
            // check, then fires three projectiles from 0.4 below the eye: one straight ahead and
            // one spread degrees to each side about the camera's up axis.
            NewWeaponCharges.sword0Charge = 0;
            SwingCheck();
            LightSwingAnim();
            cc.CameraShake(0.3f);

            Vector3 spawnPos = cc.GetDefaultPos();
            spawnPos.y -= 0.4f;
            SpawnProjectile(spawnPos, cc.transform.forward);

            Vector3 up = cc.transform.up;
            Vector3 left = cc.transform.forward;
            left = Quaternion.AngleAxis(-spread, up) * left;
            Vector3 right = cc.transform.forward;
            right = Quaternion.AngleAxis(spread, up) * right;
            SpawnProjectile(spawnPos, left);
            SpawnProjectile(spawnPos, right);
            Instantiate(swingSound);
        }

        private GameObject SpawnProjectile(Vector3 pos, Vector3 dir, float mod = 1, float speedMod = 1)
        {
            // Each projectile starts 0.8 ahead along the camera and is tagged sword plus the
            // variation number. speedMod is added to speed and ten times speedMod to turnSpeed, so
            // the default 1 adds 1 and 10, and a level 0 burst shot adds 30 and 300.
            pos += cc.transform.forward * 0.8f;
            GameObject spawnedProjectile = Instantiate(swingProjectile, pos, Quaternion.identity);
            spawnedProjectile.transform.forward = dir;
            Projectile proj = spawnedProjectile.GetComponent<Projectile>();
            proj.sourceWeapon = this.gameObject;
            proj.weaponType = "sword" + variation.ToString();
            proj.damage = swingDamage*mod;
            proj.speed += speedMod;
            proj.turnSpeed += speedMod * 10f;

            return spawnedProjectile;
        }

        public void SwingSuccess(Vector3 point, Transform target, int total, float dmgMult = 1, bool checkLastEid = false)
        {
            // Only these body-part tags count as enemy hits. The enemy is found through
            // EnemyIdentifierIdentifier, and a part without one is ignored.
            if(target.gameObject.tag == "Enemy" 
            || target.gameObject.tag == "Head" 
            || target.gameObject.tag == "Body" 
            || target.gameObject.tag == "Limb" 
            || target.gameObject.tag == "EndLimb")
            {
                EnemyIdentifier eid = null;
                if (target.TryGetComponent<EnemyIdentifierIdentifier>(out EnemyIdentifierIdentifier eidid))
                    eid = eidid.eid;
                if (eid)
                {
                    if (eid.dead)
                        return;
                    // With checkLastEid, the same enemy twice in a row is skipped, and the hit
                    // sound plays only for a new one.
                    if(checkLastEid)
                    {
                        if (lastChargeEid == eid)
                        {
                            return;
                        }
                        Instantiate(swingHitSound);
                        lastChargeEid = eid;
                    }

                    // An enemy is damaged at most once per swing or dash, however many of its
                    // parts are touched.
                    if (targetsThisSwing.Contains(eid)) return;
                    targetsThisSwing.Add(eid);
                    if (!eid.hitterWeapons.Contains("sword"+variation.ToString()))
                    {
                        eid.hitterWeapons.Add("sword" + variation.ToString());
                    }
                    MonoSingleton<TimeController>.Instance.HitStop(0.05f);
                    cc.CameraShake(0.5f);
                    shud.AddPoints(1, pierceStyle, base.gameObject);

                    eid.hitter = hitter;
                    // Damage is swingDamage divided by total, with a push of 3000 back toward the
                    // player; each hit also gives a 0.05 s hit stop and pierce style points.
                    eid.DeliverDamage(target.gameObject, cc.transform.forward * -3000f, point, swingDamage / total, false, 1f, null, false);
                }
            }
            else if (target.gameObject.tag == "Coin")
            {
                Coin coin = target.GetComponent<Coin>();
                // Only a coin already marked doubled is punched back.
                if (!coin || !coin.doubled) return;
                target.GetComponent<Coin>()?.DelayedPunchflection();
            }
            else
            {
                // Anything else on layer 14 whose root has StakeSpinning is broken.
                if (target.gameObject.layer == 14
                  && target.root.TryGetComponent(out StakeSpinning _stake)) 
                {
                    _stake.NewBreak(true);
                }
            }
        }

        /// <summary>
        /// Hitter name given to every enemy this sword damages.
        /// </summary>
        public const string hitter = "slice";

        private void GetStuff()
        {
            // Overwrites the serialized ignoreEnemyTrigger, so its inspector value has no effect
            // once this has run.
            environmentMask = LayerMask.GetMask("Environment", "Outdoors", "Item");
            ignoreEnemyTrigger = LayerMask.GetMask("Limb", "BigCorpse", "Projectile");
            enemyMask |= 1 << 10;
            shud = MonoSingleton<StyleHUD>.Instance;
            targeter = Camera.main.GetComponent<CameraFrustumTargeter>();
            inman = MonoSingleton<InputManager>.Instance;
            wid = gameObject.GetComponent<WeaponIdentifier>();
            aud = gameObject.GetComponent<AudioSource>();
            cc = MonoSingleton<CameraController>.Instance;
            cam = cc.GetComponent<Camera>();
            smr = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            gc = gameObject.GetComponentInParent<GunControl>();
            anim = gameObject.GetComponentInChildren<Animator>();
            wpos = gameObject.GetComponent<WeaponPos>();

            wc = MonoSingleton<WeaponCharges>.Instance;
        }
        /// <summary>
        /// Shared hit result written by ChargeChecks and SwingCheck; it is valid only right after
        /// the cast that filled it.
        /// </summary>
        private RaycastHit hit;

    }
}
