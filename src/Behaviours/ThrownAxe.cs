/*
 * Gives a thrown axe its hitbox: it pushes a parent rigidbody forward for forwardTime seconds,
 * then stops it and damages enemies it touches. When ignites is set, it also upgrades projectiles
 * it passes through. A Projectile gains damage, an explosion and possibly homing, and a Nail is
 * heated; both get a thorn object attached and are credited to sourceWeapon. Projectiles with a
 * child named FireInst are skipped. On destruction, it leaves destroyParticle at the parent's
 * pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectProphet.Behaviours
{
    public class ThrownAxe : MonoBehaviour
    {
        public GameObject sourceWeapon;

        public int stylePoints;

        public int igniteStylePoints;

        public float damage;

        public float speed;

        private float forwardTimer;

        public float forwardTime;

        public bool ignites;

        public bool virtues;

        public Transform parent;

        public GameObject destroyParticle;

        public GameObject thorn;

        private Rigidbody rb;

        public GameObject explosive;

        public GameObject bigExplosive;

        private const float predictionRadius = 50;

        public string styleID = "";

        public string igniteStyleID = "";

        public string igniteProjID = "";

        public bool hitOnce = false;
        /// <summary>
        /// Enemies already damaged by this axe; consulted only when hitOnce is set, so each enemy
        /// takes one hit.
        /// </summary>
        private List<EnemyIdentifier> eids = new List<EnemyIdentifier>();

        public virtual void Start()
        {
            if (explosive == null)
            {
                explosive = MonoSingleton<FistControl>.Instance.currentPunch.parriedProjectileHitObject;
            }
            forwardTimer = forwardTime;
            // parent must be assigned before Start, since the rigidbody is taken from it.
            rb = parent.GetComponent<Rigidbody>();
        }

        public virtual void Update()
        {
            if (parent)
            {
                
                if (forwardTimer > 0)
                {
                    forwardTimer -= Time.deltaTime;

                    // Velocity is rewritten every frame while the timer runs, so the axe flies
                    // straight: with speed 1 and fixedDeltaTime 0.02, that gives 0.02 * 100 = 2
                    // units per second.
                    if (rb)
                        rb.velocity = parent.transform.forward * Time.fixedDeltaTime * (speed * 100);

                }
                else if (forwardTimer != -6460)
                {
                    forwardTimer = -6460;
                    if (rb)
                        rb.velocity = Vector3.zero;
                }
            }
        }

        public void OnDestroy()
        {
            if (destroyParticle != null)
            {
                Vector3 pos = parent != null ? parent.position : transform.position;
                Quaternion rot = parent != null ? parent.rotation : transform.rotation;

                Instantiate(destroyParticle, pos, rot);
            }
        }

        private void AttachThorn(Transform tsf)
        {
            if (thorn == null)
                return;

            Transform fireClone = Instantiate(thorn).transform;
            fireClone.SetParent(tsf);
            fireClone.localPosition = Vector3.zero;
            fireClone.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Searches EnemyTrigger colliders within 50 units for EnemyIdentifiers and picks the one
        /// whose weak point is nearest by squared distance; the 9999 start admits only weak points
        /// closer than about 100 units. The chosen weak point becomes a horizontal-only homing
        /// target with no prediction.
        /// </summary>
        private void HomeToNearest(Projectile proj)
        {
            if (proj.homingType != HomingType.None || !proj.playerBullet)
                return;

            LayerMask mask = LayerMask.GetMask("EnemyTrigger");
            Collider[] cols = Physics.OverlapSphere(proj.transform.position, predictionRadius, mask, QueryTriggerInteraction.Collide);

            float closestTargetDistanceSqr = 9999;
            Transform chosen = null;

            foreach (var item in cols)
            {
                Utils.Log("Candidate: " + item.gameObject.name);
                EnemyIdentifier eid = item.GetComponent<EnemyIdentifier>();
                if (eid)
                {
                    float sqrMagToTarget = (eid.weakPoint.transform.position - proj.transform.position).sqrMagnitude;
                    if (sqrMagToTarget < closestTargetDistanceSqr)
                    {
                        chosen = eid.weakPoint.transform;
                        closestTargetDistanceSqr = sqrMagToTarget;
                    }
                }
            }

            if (chosen)
            {
                proj.homingType = HomingType.HorizontalOnly;
                proj.predictiveHomingMultiplier = 0;
                proj.target = new EnemyTarget(chosen);
                Utils.Log("Truth: " + chosen.gameObject.name);
            }
        }

        public virtual void OnTriggerEnter(Collider other)
        {
            if (ignites && other.gameObject.layer == 14)
            {
                Projectile pro = other.GetComponentInParent<Projectile>();
                if (pro != null)
                {
                    // Projectiles with a child named FireInst are left unchanged, so the extra
                    // damage is not added to them again.
                    if (pro.transform.Find(FireInst))
                        return;
                    // Adds 8 damage and makes the projectile ignore explosions; one that was not
                    // explosive gets the normal explosion, and one that already was gets
                    // bigExplosive.
                    pro.damage += 8;
                    pro.ignoreExplosions = true;
                    if (!pro.explosive)
                    {
                        pro.explosive = true;
                        pro.explosionEffect = explosive;
                    }
                    else
                        pro.explosionEffect = bigExplosive;

                    // Homing is tried before playerBullet is set, so a projectile that was not
                    // already a player bullet gets no homing from this pass.
                    HomeToNearest(pro);

                    pro.playerBullet = true;
                    pro.weaponType = igniteProjID;
                    pro.sourceWeapon = sourceWeapon;
                    AttachThorn(pro.transform);
                    return;
                }

                Nail nail = other.GetComponentInParent<Nail>();
                if (nail != null)
                {
                    if (nail.transform.Find(FireInst))
                        return;
                    nail.heated = true;
                    nail.weaponType = igniteProjID;
                    nail.sourceWeapon = sourceWeapon;
                    AttachThorn(nail.transform);
                    return;
                }
            }

            if (other.gameObject.layer == 10 || other.gameObject.layer == 11)
            {
                EnemyIdentifierIdentifier eidid = other.GetComponentInParent<EnemyIdentifierIdentifier>();
                EnemyIdentifier eid = eidid != null ? eidid.eid : null;

                if (eidid != null && eid != null)
                {
                    // Damage needs the enemy's own Collider and a living enemy; Minos Prime is
                    // skipped unless virtues is set.
                    Collider eidCol = eid.GetComponent<Collider>();
                    if (eidCol != null && !eid.dead)
                    {
                        bool magicTarget = eid.enemyType == EnemyType.MinosPrime && !virtues;
                        if (!magicTarget)
                        {
                            if (hitOnce)
                            {
                                if (eids.Contains(eid))
                                    return;
                                else
                                    eids.Add(eid);
                            }

                            if (sourceWeapon != null)
                                eid.hitter = sourceWeapon.name;
                            // The force points from the enemy back toward the axe's parent and
                            // grows with their distance, since it is not normalized: 2 units apart
                            // gives 2000.
                            eid.DeliverDamage(other.gameObject, (other.transform.position - parent.position) * -1000f, other.transform.position, damage, false, 0f, null, false);
                            MonoSingleton<StyleHUD>.Instance.AddPoints(stylePoints, styleID, sourceWeapon);

                            // Burning also gives igniteStylePoints, but only when the enemy has a
                            // Flammable child; Burn keeps its current burning flag.
                            if (ignites)
                            {
                                Flammable flammable = eid.GetComponentInChildren<Flammable>();
                                if (flammable)
                                {
                                    flammable.Burn(2f, flammable.burning);
                                    MonoSingleton<StyleHUD>.Instance.AddPoints(igniteStylePoints, igniteStyleID, sourceWeapon);
                                }
                            }
                        }
                    }
                }
            }
        }

        const string FireInst = "Crossbow Fire(Clone)";
    }
}
