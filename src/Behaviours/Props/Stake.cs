/*
 * A thrown stake sweeps ahead along its velocity on each physics step, pierces a limited number of
 * enemies, and then embeds in an enemy or in the environment. OnFixedUpdate sphere-casts for
 * environment and, on a hit, for enemies in the same stretch, sending enemies to EnemyQuery and
 * walls to OnHit. EnemyQuery decides for each enemy whether the stake passes through via
 * NewDamageEnemy or stops via NewHitEnemy, which attaches the stake to the struck transform. Once
 * the inherited hit flag is set, EnemyQuery does nothing and no second environment stop happens.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectProphet.Behaviours.Props
{
    public class Stake : Nail
    {
        public bool piercesLight;
        public bool piercesHeavy;

        /// <summary>
        /// Maximum number of enemies pierced before the stake embeds; pierceCt counts up to it.
        /// </summary>
        int pierceMax = 7;
        public CapsuleCollider myCol;
        /// <summary>
        /// Enemies EnemyQuery has already counted, so several colliders belonging to one enemy
        /// pierce or stop the stake only once.
        /// </summary>
        private List<EnemyIdentifier> eids = new List<EnemyIdentifier>();
        private float hitTargetSpeed;
        private Vector3 hitTarget;
        bool hitEnvironment;
        int pierceCt;

        public void OnFixedUpdate()
        {
            // After an environment hit, the stake glides to hitTarget at the speed it had on
            // impact instead of snapping there.
            if (hitEnvironment && transform.position != hitTarget)
            {
                Vector3 pos = transform.position;
                pos = Vector3.MoveTowards(pos, hitTarget, hitTargetSpeed * Time.fixedDeltaTime);
                transform.position = pos;
            }


            if (rb == null) return;

            var raycastMask = 1 << 8;
            var triggersMask = 1 << 24;
            var mask = raycastMask | triggersMask;
            // The casts span only the distance the stake moves during this physics step.
            var travelDistance = rb.velocity.magnitude * Time.fixedDeltaTime;
            if (Physics.SphereCast(transform.position, myCol.radius, rb.velocity.normalized, out var hitInfo, travelDistance, mask, QueryTriggerInteraction.Ignore))
            {
                raycastMask = 1 << 10;
                triggersMask = 1 << 11;
                mask = raycastMask | triggersMask;
                // Enemies on layers 10 and 11 in the same stretch are checked before the stake
                // stops, with triggers included, so an enemy standing in front of the wall is
                // still queried.
                if (Physics.SphereCast(transform.position, myCol.radius, rb.velocity.normalized, out var hitNPCRaycast, travelDistance, mask, QueryTriggerInteraction.Collide))
                {
                    EnemyQuery(hitNPCRaycast.collider);
                }

                if (!hit)
                {
                    hitTargetSpeed = rb.velocity.magnitude;
                    OnHit(hitInfo.collider);
                    hitEnvironment = true;
                    // The rest point sits off the surface along its normal by a fiftieth of the
                    // collider height. A height of 2 leaves it 0.04 units out.
                    hitTarget = hitInfo.point + (hitInfo.normal * myCol.height / 50);
                }
            }
        }

        private void OnHit(Collider col)
        {
            hit = true;

            rb.velocity = Vector3.zero;
            rb.isKinematic = true;

            aud.clip = environmentHitSound;
            aud.volume = 0.6f;
            aud.pitch = UnityEngine.Random.Range(0.6f, 1.3f);
            aud.Play();

            var smoke = gameObject.GetComponentInChildren<SmokeSpawner>();
            if (smoke)
            {
                smoke.Hit();
                smoke.SmokeSpawn();
                smoke.enabled = false;
            }

            var trail = gameObject.GetComponentInChildren<TrailRenderer>();
            if (trail) trail.enabled = false;
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == 10 || other.gameObject.layer == 11) EnemyQuery(other);
        }
        private void EnemyQuery(Collider other)
        {
            if (!sawblade && !hit && ((other.gameObject.tag == "Head" || other.gameObject.tag == "Body" || other.gameObject.tag == "Limb" || other.gameObject.tag == "EndLimb") || other.gameObject.tag == "Enemy"))
            {
                if (other.gameObject.TryGetComponent<EnemyIdentifierIdentifier>(out var eidid))
                {
                    if (eids.Contains(eidid.eid)) return;
                    eids.Add(eidid.eid);
                    // The stake passes through when the enemy's size matches a pierce flag and
                    // fewer than pierceMax enemies have been pierced. With pierceCt starting at 0
                    // and pierceMax at 7, seven enemies are pierced and the eighth stops the
                    // stake.
                    if (!(((eidid.eid.bigEnemy && piercesHeavy) || (!eidid.eid.bigEnemy && piercesLight)) && pierceCt < pierceMax))
                    {
                        hit = true;
                        NewHitEnemy(other.transform);

                        MonoSingleton<TimeController>.Instance.HitStop(0.03f);
                        aud.clip = enemyHitSound;
                        aud.pitch = UnityEngine.Random.Range(0.6f, 1.3f);
                        aud.volume = 0.6f;
                        aud.Play();
                    }
                    else
                    {
                        MonoSingleton<TimeController>.Instance.HitStop(0.01f);
                        pierceCt++;
                        NewDamageEnemy(other.transform, eidid.eid);
                    }
                }
            }
        }

        public void NewHitEnemy(Transform other, EnemyIdentifierIdentifier eidid = null)
        {
            if ((eidid || (other.TryGetComponent(out eidid))) && eidid.eid && !(enemy && eidid && eidid.eid && eidid.eid.enemyType == safeEnemyType) && !hitLimbs.Contains(other))
            {
                hit = true;
                if (aud == null) aud = GetComponent<AudioSource>();
                aud.clip = enemyHitSound;
                aud.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                aud.volume = 0.2f;
                aud.Play();

                if (eidid && eidid.eid)
                    NewDamageEnemy(other, eidid.eid);

                if (rb == null) rb = GetComponent<Rigidbody>();

                
                // Turning off every collider and removing the Rigidbody freezes the stake. The
                // parenting below keeps its world position, so it then follows the struck body.
                var allColliders = GetComponentsInChildren<Collider>();
                foreach(var col in allColliders)
                {
                    col.enabled = false;
                }
                rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
                rb.isKinematic = true;
                Destroy(rb);

                transform.position += transform.forward * -0.5f;
                transform.SetParent(other.transform, true);

                if (TryGetComponent<TrailRenderer>(out var tr))
                {
                    tr.enabled = false;
                }

                // Cancels any pending Invoke of RemoveTime on this component.
                CancelInvoke("RemoveTime");
            }
        }

        public void NewDamageEnemy(Transform other, EnemyIdentifier eid)
        {
            eid.hitter = "stake";
            if (!eid.hitterWeapons.Contains(weaponType))
            {
                eid.hitterWeapons.Add(weaponType);
            }

            float dmg = damage;

            if (fodderDamageBoost && !eid.dead)
            {
                dmg *= GetFodderDamageMultiplier(eid.enemyType);
            }

            if (eid.enemyType == EnemyType.Mindflayer) dmg *= 0.5f;

            // Damage is doubled when punched, after the Mindflayer halving: base damage 4 on a
            // punched stake against a Mindflayer ends at 4 * 0.5 * 2 = 4. The knockback points
            // from the stake toward the struck transform with force 3000.
            eid.DeliverDamage(other.gameObject, (other.transform.position - base.transform.position).normalized * 3000f, base.transform.position, dmg * (!punched ? 1 : 2), false, 0f, sourceWeapon);

            if (heated)
            {
                Flammable f = eid.GetComponentInChildren<Flammable>();
                // A stake with enemy false burns only targets without enemyOnly, and one with
                // enemy true burns only targets without playerOnly.
                if (f != null && (enemy || !f.enemyOnly) && (!enemy || !f.playerOnly))
                {
                    f.Burn(2f, f.burning);
                }
            }
        }
    }
}
