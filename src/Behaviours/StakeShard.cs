/*
 * A Harpoon-based shard that sticks into enemies or into surfaces on layer 8 or 24, and that
 * drains a small health pool from an enemy through repeated leech ticks. OnTriggerEnter decides
 * the outcome on first contact: an enemy hitbox takes the remaining damage and the shard latches
 * on, while a surface pins the shard and parents it to that surface or to a GoreZone. FixedUpdate
 * then runs leech ticks, or checks for steep walls when the target has no enemy identifier.
 * OnDestroy turns any destruction within 100 units of the start point into a StakeSpinning break
 * object thrown toward the player. Invokes scheduled in Start and restarted by NewPunched bound
 * the shard's lifetime.
 */
using ProjectProphet.Behaviours.Props;
using UnityEngine;
using BepInEx;

namespace ProjectProphet.Behaviours {
    public class StakeShard : Harpoon {
        /// <summary>
        /// Leech health pool. Each leech tick subtracts individualHit from it, and whatever is left
        /// when the shard dies is added to the break stake's damage.
        /// </summary>
        private float totalHealth = 6f;
        private float runningHealth = 0f;

        /// <summary>
        /// Interval counted down by runningDrill between leech ticks. It is decremented only once
        /// per 0.05 s drillCooldown step, so ticks come less often than this value suggests.
        /// </summary>
        private float totalDrillTime = 0.05f;
        private float runningDrill = 0f;

        /// <summary>
        /// With a pool of 6 and hits of 2, there are three ticks: 6 to 4, 4 to 2, then 2 is not
        /// greater than 2, so the last tick deals the remaining 2 and destroys the shard.
        /// </summary>
        private float individualHit = 2f;
        /// <summary>
        /// Rises by 0.2 before each tick's sound, so three ticks play at 1.2, 1.4 and 1.6.
        /// </summary>
        private float leechPitch = 1f;

        public float drillTime;

        [SerializeField]
        public GameObject detachSound;

        [SerializeField]
        public GameObject leechSound;

        [SerializeField]
        public GameObject breakPrefab;

        [SerializeField]
        public GameObject shardPrefab;
        /// <summary>
        /// Its radius is added to the wall-sweep distance in FixedUpdate.
        /// </summary>
        private SphereCollider col;

        public string weaponType;
        public GameObject sourceWeapon;

        /// <summary>
        /// Set by FixedUpdate on a steep wall so that OnDestroy places the break stake at
        /// reboundPoint.
        /// </summary>
        bool rebounded;
        Vector3 reboundPoint, reboundNormal;

        /// <summary>
        /// Caches components, resets the per-throw counters, and schedules a 5 s miss cleanup, a 30
        /// s hard lifetime and a 2 s distance check.
        /// </summary>
        public void Start()
        {
            runningHealth = totalHealth;
            rb = GetComponent<Rigidbody>();
            tr = GetComponent<TrailRenderer>();
            col = GetComponent<SphereCollider>();

            damageLeft = damage;
            if (drill)
            {
                drillHitsLeft = drillHits;
            }

            Invoke("DestroyIfNotHit", 5f);
            Invoke("MasterDestroy", 30f);
            Invoke("SlowUpdate", 2f);

            // Reference point for SlowUpdate's 999-unit cutoff and OnDestroy's 100-unit check.
            startPosition = transform.position;
        }

        /// <summary>
        /// Reschedules itself every 2 s. Once the shard is over 999 units from its start, it
        /// destroys the shard, and OnDestroy then skips spawning the break stake.
        /// </summary>
        public void SlowUpdate() {
            if (Vector3.Distance(startPosition, transform.position) > 999f)
            {
                Destroy(gameObject);
                return;
            }

            Invoke("SlowUpdate", 2f);
        }

        //Rotation
        public void Update() {
            // Rotation is skipped when the shard is stuck, punched or moving at 1 unit/s or less,
            // so a nearly still shard keeps its last facing.
            if (stopped || punched || rb.velocity.magnitude <= 1f)
                return;
            transform.LookAt(transform.position + rb.velocity);
        }

        public void FixedUpdate() {
            // Work happens only while the shard is stuck in a target as a driller.
            if (stopped && drilling && target) {
                // Counts the cooldown down to zero, then acts and resets it to 0.05. In
                // FixedUpdate, Time.deltaTime is the fixed step; at 0.02 s that is 0.05, 0.03,
                // 0.01, 0, so the shard acts every fourth physics step.
                if (drillCooldown != 0f) {
                    drillCooldown =
                        Mathf.MoveTowards(drillCooldown, 0f, Time.deltaTime);
                } else {
                    drillCooldown = 0.05f;
                    if (target.eid) {
                        // Destroy is deferred, so the rest of this step still runs on a dead
                        // target.
                        if (target.eid.dead) Destroy(gameObject);

                        target.eid.hitter = "drill";

                        // runningDrill also drops by only one fixed step per action. At 0.02 s it
                        // goes from 0.05 to 0.03, 0.01 and -0.01, so a leech tick lands on every
                        // fourth action.
                        if (runningDrill > 0f) {
                            runningDrill -= Time.deltaTime;
                        } else {
                            // Do drilling damage
                            runningDrill = totalDrillTime;
                            float damageToDo = individualHit;

                            // A tick never takes more than the pool holds; the tick that empties
                            // the pool destroys the shard, but the shard still finishes the tick.
                            if (runningHealth > individualHit) {
                                runningHealth -= individualHit;
                            } else {
                                damageToDo = runningHealth;
                                runningHealth = 0f;
                                Destroy(gameObject);
                            }

                            // Adds a child visual five local units ahead of the shard, with random
                            // yaw and roll, scaled by 6.
                            GameObject shard = Instantiate(shardPrefab, transform.position, transform.rotation);
                            shard.transform.SetParent(transform, true);
                            shard.transform.localPosition = new Vector3(0, 0, 5f);
                            shard.transform.localRotation = Quaternion.Euler(-90, Random.Range(0f, 180f), Random.Range(-45f, 45f));
                            shard.transform.localScale = Vector3.one * 6;

                            leechPitch += 0.2f;
                            Instantiate(leechSound, transform.position, Quaternion.identity).GetComponent<AudioSource>().pitch =
                                leechPitch;
                            MonoSingleton<TimeController>.Instance.HitStop(0.01f);
                            MonoSingleton<StyleHUD>.Instance.AddPoints(50, "gabriel.iceleech",
                                    sourceWeapon);
                            // Strays take half, so a 2-point tick deals 1.
                            if (target.eid.enemyType == EnemyType.Stray)
                                damageToDo *= 0.5f;
                            Utils.Log($"Leech damage: {damageToDo}");
                            target.eid.DeliverDamage(target.gameObject, Vector3.zero,
                                transform.position, damageToDo, false, 0f, sourceWeapon);
                        }
                    } else {
                        // Sweep reach is this step's travel plus the collider radius. At speed 10
                        // with a 0.02 s step and radius 0.5, that is 0.7.
                        float distToWall = rb.velocity.magnitude * Time.fixedDeltaTime + col.radius;
                        if (rb.velocity.magnitude > 0f && rb.SweepTest(rb.velocity.normalized, out RaycastHit hit, distToWall) &&
                            (hit.transform.gameObject.layer == 8 || hit.transform.gameObject.layer == 24)) {
                            // A dot below 0.5 means the normal is more than 60 degrees from up, so
                            // walls and ceilings count but floors do not.
                            float dot = Vector3.Dot(hit.normal, Vector3.up);

                            if (dot < 0.5f) {
                                rebounded = true;
                                reboundNormal = hit.normal;
                                reboundPoint = hit.point;
                                // OnDestroy then spawns the stake at the wall contact point instead
                                // of the shard's own position.
                                Destroy(gameObject);
                                return;
                            }
                        }
                    }

                    // Runs after every action in both branches. Once drillHitsLeft reaches zero,
                    // the shard is destroyed unless the PauseTimedBombs cheat is active.
                    if (drillHitsLeft > 0)
                    {
                        drillHitsLeft--;
                    } 
                    else if (!ULTRAKILL.Cheats.PauseTimedBombs.Paused)
                    {
                        Destroy(gameObject);
                    }
                }
            }
        }

        public void OnDestroy() {
            // Distant deaths, including SlowUpdate's 999-unit cleanup, produce no effects and no
            // break stake.
            if (Vector3.Distance(startPosition, transform.position) > 100f) return;
            MonoSingleton<TimeController>.Instance.HitStop(0.2f);

            Vector3 finalPos = transform.position;
            if (rebounded) finalPos = reboundPoint;

            Instantiate(detachSound, finalPos, Quaternion.identity);
            GameObject breaks = Instantiate(breakPrefab, finalPos, transform.rotation);
            StakeSpinning spin = breaks.GetComponent<StakeSpinning>();
            // Without a StakeSpinning on the break prefab, only the sound and the break object
            // appear.
            if (spin == null) return;
            // rb is assigned here because LaunchTowardsPlayer uses it in the same call.
            spin.rb = spin.GetComponent<Rigidbody>();
            spin.LaunchTowardsPlayer();
            // Leftover leech health adds to the damage: after one tick, 4 + 5 = 9. After a full
            // drain or with no enemy, the damage is 5.
            if (target && target.eid) spin.damage = runningHealth + 5f;
            else spin.damage = 5f;

            spin.sourceWeapon = sourceWeapon;
        }

        public void OnEnable() {
            // Keeps the enemy's drillers list in step when a stuck drilling shard is re-enabled or
            // disabled.
            if (stopped && target && target.eid &&
             drill) target.eid.drillers.Add(this);
        }

        public void OnDisable() {
            if (stopped && target && target.eid &&
                drill && target.eid.drillers.Contains(this)) target.eid.drillers.Remove(this);
        }

        public void OnTriggerEnter(Collider other) {
            // Looked up before branching, because both the enemy and the surface paths parent to
            // it.
            GoreZone goreZone = other.GetComponentInParent<GoreZone>();

            // Enemy path: only before the first hit, and only on layer 10 or 11 colliders with one
            // of the five hitbox tags.
            if (!hit && (other.gameObject.layer == 10 || other.gameObject.layer == 11) && (
                    other.gameObject.CompareTag("Armor") ||
                    other.gameObject.CompareTag("Head") ||
                    other.gameObject.CompareTag("Body") ||
                    other.gameObject.CompareTag("Limb") ||
                    other.gameObject.CompareTag("EndLimb")
                )) {
                // Requires an enemy other than the current target. A drilling shard also skips
                // enemies that are already harpooned.
                if (other.TryGetComponent(out EnemyIdentifierIdentifier enemyid) && enemyid.eid && (!target || !target.eid || enemyid.eid != target.eid) && (!drill || !enemyid.eid.harpooned)) {
                    target = enemyid;
                    hit = true;

                    EnemyIdentifier enemyIdentifier = target.eid;
                    enemyIdentifier.hitter = "harpoon";
                    // Health is read before the damage is dealt so the overflow can carry over.
                    // With health 3 and damageLeft 5, damageLeft becomes 2; otherwise damageLeft
                    // is unchanged.
                    float health = enemyIdentifier.health;
                    float damageToDo = damageLeft;
                    if (enemyIdentifier.enemyType == EnemyType.Stray)
                        damageToDo *= 0.5f;
                    Utils.Log($"Trigger damage: {damageToDo}");
                    enemyIdentifier.DeliverDamage(other.gameObject, Vector3.zero, transform.position, damageToDo, false, 1f, sourceWeapon);
                    if (drill)
                        enemyIdentifier.drillers.Add(this);
                    //Setting damage left
                    if (health < damageLeft)
                        damageLeft -= health;

                    // On layer 10 the shard is jointed to the enemy's parent rigidbody and kept
                    // under the gore zone. On layer 11 it is frozen in place and parented to the
                    // hit collider.
                    if (other.gameObject.layer == 10) {
                        fj = gameObject.AddComponent<FixedJoint>();
                        fj.connectedBody = other.gameObject.GetComponentInParent<Rigidbody>();
                        if (goreZone != null)
                            transform.SetParent(goreZone.transform, true);
                    } else {
                        rb.velocity = Vector3.zero;
                        rb.useGravity = false;
                        rb.constraints = RigidbodyConstraints.FreezeAll;
                        transform.SetParent(other.transform, true);
                    }

                    // A dead, not yet harpooned layer-10 body without a special death is pulled to
                    // the shard and carried forward. Clearing hit lets a drilling shard catch
                    // another enemy.
                    if (enemyIdentifier.dead && !enemyIdentifier.harpooned
                        && other.gameObject.layer == 10
                        && (!enemyIdentifier.machine || !enemyIdentifier.machine.specialDeath)) {
                        enemyIdentifier.harpooned = true;
                        other.gameObject.transform.position = transform.position;
                        rb?.AddForce(transform.forward, ForceMode.VelocityChange);

                        if (drill) hit = false;
                    } else {
                        // Any other hit pins the shard, starts drilling if drill is set, stops the
                        // trail and starts any TimeBomb countdown.
                        stopped = true;
                        if (drill)
                            drilling = true;

                        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
                        tr.emitting = false;

                        TimeBomb tb = GetComponent<TimeBomb>();
                        if (tb != null) {
                            tb.StartCountdown();
                        }
                    }

                    // aud is not fetched in Start, so it is looked up lazily on the first hit.
                    if (aud == null) {
                        aud = GetComponent<AudioSource>();
                    }

                    aud.clip = enemyHitSound;
                    aud.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                    aud.volume = 0.4f;
                    aud.Play();
                }
            } else if (!stopped && (other.gameObject.layer == 8 || other.gameObject.layer == 24)) {
                // A drilling shard that has not yet hit an enemy breaks on surfaces, and OnDestroy
                // still spawns its break stake.
                if (drill && !hit) Destroy(gameObject);
                else {
                    stopped = true;
                    hit = true;

                    rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
                    rb.isKinematic = true;

                    // Doors, moving objects and registered scrollers carry the shard. If they have
                    // a rigidbody, a FixedJoint holds it, and the shard goes back to non-kinematic
                    // so the joint can move it.
                    if (other.gameObject.CompareTag("Door") || other.gameObject.CompareTag("Moving") ||
                        (MonoSingleton<ComponentsDatabase>.Instance && MonoSingleton<ComponentsDatabase>.Instance.scrollers.Contains(other.transform)))
                    {
                        Rigidbody otherRb = other.gameObject.GetComponent<Rigidbody>();
                        if (otherRb)
                        {
                            FixedJoint fj = gameObject.AddComponent<FixedJoint>();
                            fj.connectedBody = otherRb;
                            rb.isKinematic = false;
                        }
                        hit = true;
                        transform.SetParent(other.transform, true);

                        
                        if (MonoSingleton<ComponentsDatabase>.Instance && MonoSingleton<ComponentsDatabase>.Instance.scrollers.Contains(other.transform) && other.transform.TryGetComponent(out ScrollingTexture scrolling))
                        {
                            scrolling.attachedObjects.Add(transform);
                            if (TryGetComponent(out BoxCollider col))
                            {
                                // The offset runs from the shard's position to the box-collider
                                // point nearest the surface point closest to the shard's front
                                // end, that is position plus forward times size.z times
                                // lossyScale.z.
                                scrolling.specialScrollers.Add(
                                    new WaterDryTracker(
                                        transform, 
                                        col.ClosestPoint(other.ClosestPoint(transform.position + transform.forward * col.size.z * transform.lossyScale.z))
                                        - transform.position));
                            }
                        }

                        

                    } else if (goreZone != null) {
                        transform.SetParent(goreZone.transform, true);
                    } else {
                        // array[0] is taken as the starting candidate whether or not it is active.
                        // Later entries replace it only when they are active and closer.
                        GoreZone[] array = FindObjectsOfType<GoreZone>();
                        if (array != null && array.Length != 0) {
                            GoreZone goreZone2 = array[0];
                            if (array.Length > 1) {
                                for (int i = 1; i < array.Length; i++) {
                                    if (array[i].gameObject.activeInHierarchy &&
                                        Vector3.Distance(goreZone2.transform.position, transform.position) > Vector3.Distance(array[i].transform.position, transform.position)) {
                                        goreZone2 = array[i];
                                    }
                                }
                            }

                            transform.SetParent(goreZone2.transform, true);
                        }
                    }

                    if (aud == null) {
                        aud = GetComponent<AudioSource>();
                    }

                    aud.clip = environmentHitSound;
                    aud.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                    aud.volume = 0.4f;
                    aud.Play();

                    // Unlike the enemy path, a surface hit always starts the TimeBomb countdown
                    // when one is present.
                    tr.emitting = false;

                    TimeBomb tb = GetComponent<TimeBomb>();
                    if (tb != null) {
                        tb.StartCountdown();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the shard to flight: the hit and stop flags are cleared, the 5 s and 30 s timers
        /// restart, any pending corpse check is cancelled, and the shard is unfrozen, unparented
        /// and pushed forward at 150 without gravity.
        /// </summary>
        public void NewPunched() {
            hit = false;
            stopped = false;
            drilling = false;
            punched = true;
            damageLeft = damage;
            drillHitsLeft = drillHits;
            CancelInvoke("DestroyIfNotHit");
            Invoke("DestroyIfNotHit", 5);
            CancelInvoke("MasterDestroy");
            Invoke("MasterDestroy", 30);
            CancelInvoke("DestroyIfOnCorpse");

            rb.isKinematic = false;
            rb.useGravity = false;
            rb.AddForce(transform.forward * 150, ForceMode.VelocityChange);

            aud.Stop();

            rb.constraints = RigidbodyConstraints.None;
            transform.SetParent(null, true);

            if (tr) {
                tr.emitting = true;
            }

            if (target && target.eid) {
                target.eid.drillers.Remove(this);
                MonoSingleton<StyleHUD>.Instance.AddPoints(100, string.Empty,
                                    sourceWeapon);
                Instantiate(leechSound, transform.position, Quaternion.identity);
                // damageLeft was just reset to damage, so this hit deals half of the full damage.
                // With damage 4, that is 2, with a forward knockback of 150.
                target.eid.DeliverDamage(target.gameObject, transform.forward * 150f,
                    transform.position, damageLeft / 2, true, 1f, sourceWeapon);

                if (fj)
                    Destroy(fj);
            }
        }

        public void DestroyIfNotHit() {
            // Runs 5 s after a throw or a punch. A shard that has stuck somewhere is spared.
            if (!hit && !ULTRAKILL.Cheats.PauseTimedBombs.Paused)
            {
                Destroy(gameObject);
            }
        }

        public void MasterDestroy() {
            if (!ULTRAKILL.Cheats.PauseTimedBombs.Paused)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Routes the check through Invoke, so NewPunched's CancelInvoke can still stop it.
        /// </summary>
        public void DelayedDestroyIfOnCorpse() {
            Invoke("DestroyIfOnCorpse", 0f);
        }

        public void DestroyIfOnCorpse() {
            // Destroys the shard when its target has lost its enemy identifier or that enemy is
            // dead.
            if (target && (!target.eid || target.eid.dead)) {
                Destroy(gameObject);
            }
        }
    }
}
