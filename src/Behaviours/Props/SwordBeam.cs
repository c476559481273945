/*
 * Handles collisions and wall checks for a beam projectile, choosing its behaviour by what it
 * touches. NewCollide tests, in order, the player, coins, armor (or a boosted beam meeting a
 * Mindflayer body), enemy body parts, breakable environment and loose rigidbodies, and only the
 * first matching branch runs. NewUpdate overlaps a sphere near the beam on each call and ends the
 * beam when it touches wallMask. The inherited active flag gates both methods: it is cleared when
 * the beam is spent and set again only when the beam passes through a dead enemy part.
 */
using UnityEngine;

namespace ProjectProphet.Behaviours.Props
{
    public class SwordBeam : Projectile
    {

        /// <summary>
        /// This local offset is rotated into world space on each NewUpdate. With zero x and y, it
        /// places the wall probe about half a unit behind the centre along the beam's backward
        /// axis.
        /// </summary>
        public Vector3 wallHitOffset = new Vector3(0f, 0f, -0.5105829f);
        public float wallHitRadius = 0.78f;
        public LayerMask wallMask;

        public void NewCollide(Collider other)
        {
            if (!active) return;
            // Only a non-friendly beam reacts to the player, and hittingPlayer keeps this branch
            // from running again while a delayed recheck is pending.
            if (!friendly && other.gameObject.tag == "Player" && !hittingPlayer)
            {
                if (MonoSingleton<PlayerTracker>.Instance.playerType == PlayerType.Platformer)
                {
                    MonoSingleton<PlatformerMovement>.Instance.Explode(false);

                    if (explosive)
                    {
                        Explode();
                        return;
                    }

                    if (keepTrail)
                    {
                        KeepTrail();
                    }
                    CreateExplosionEffect();
                    Destroy(gameObject);
                }
                else
                {

                    // A beam from a parried spread ignores the player.
                    if (spreaded)
                    {
                        ProjectileSpread ps = GetComponentInParent<ProjectileSpread>();
                        if (ps != null)
                        {
                            if (ps.parried) return;
                        }
                    }
                    if (explosive)
                    {
                        Explode();
                        return;
                    }

                    hittingPlayer = true;
                    rb.velocity = Vector3.zero;
                    if (keepTrail)
                    {
                        KeepTrail();
                    }
                    // Velocity is zeroed and the beam is moved to the player's horizontal
                    // position, keeping its own height, before RecheckPlayerHit runs 0.05 seconds
                    // later.
                    transform.position = new Vector3(other.transform.position.x, transform.position.y, other.transform.position.z);
                    nmov = other.gameObject.GetComponentInParent<NewMovement>();
                    base.Invoke("RecheckPlayerHit", 0.05f);
                }
            }
            else if (canHitCoin && other.gameObject.tag == "Coin")
            {
                Coin coin = other.gameObject.GetComponent<Coin>();
                if (coin && !coin.shot)
                {
                    // A non-friendly beam triggers DelayedEnemyReflect, and a friendly one
                    // triggers DelayedReflectRevolver from the coin's position. A coin that is
                    // already shot is left alone, but the beam is spent either way.
                    if (!friendly)
                    {
                        coin.DelayedEnemyReflect();
                    }
                    else
                    {
                        coin.DelayedReflectRevolver(coin.transform.position, null);
                    }
                }

                if (explosive)
                {
                    Explode();
                    return;
                }

                if (keepTrail)
                {
                    KeepTrail();
                }
                active = false;
                CreateExplosionEffect();
                Destroy(gameObject);
            }
            else if (other.gameObject.tag == "Armor" && (friendly || !(other.TryGetComponent<EnemyIdentifierIdentifier>(out var eById) && eById.eid && eById.eid.enemyType == safeEnemyType)) || (boosted && other.gameObject.layer == 11 && other.gameObject.tag == "Body" && other.TryGetComponent<EnemyIdentifierIdentifier>(out var eIdbyId) && eIdbyId.eid && eIdbyId.eid.enemyType == EnemyType.Mindflayer))
            {
                // Operator precedence splits the condition above into two cases: armor not of the
                // beam's safe enemy type (any armor for a friendly beam), or a boosted beam
                // meeting a Mindflayer Body on layer 11. The ray starts one unit behind the beam
                // to find the surface normal. The beam reflects off it, restarts one unit past the
                // hit point, and records the collider so that collider never deflects it twice.
                if (!alreadyDeflectedBy.Contains(other) && Physics.Raycast(transform.position - transform.forward, transform.forward, out RaycastHit raycastHit, float.PositiveInfinity, LayerMaskDefaults.Get(LMD.EnemiesAndEnvironment)))
                {
                    transform.forward = Vector3.Reflect(transform.forward, raycastHit.normal).normalized;
                    transform.position = raycastHit.point + transform.forward;
                    Instantiate(MonoSingleton<DefaultReferenceManager>.Instance.ineffectiveSound, transform.position, Quaternion.identity);
                    alreadyDeflectedBy.Add(other);
                }
            }
            else if (active && (other.gameObject.tag == "Head" || other.gameObject.tag == "Body" || other.gameObject.tag == "Limb" || other.gameObject.tag == "EndLimb") && other.gameObject.tag != "Armor")
            {
                EnemyIdentifierIdentifier eidid = other.gameObject.GetComponentInParent<EnemyIdentifierIdentifier>();
                EnemyIdentifier damagingEnemy = null;
                if (eidid != null && eidid.eid != null)
                {
                    damagingEnemy = eidid.eid;
                }
                // Parts with no enemy are ignored. A non-friendly beam also skips its safe enemy
                // type and any pair that CheckHurtException reports.
                if (damagingEnemy == null || ((damagingEnemy.enemyType == safeEnemyType || EnemyIdentifier.CheckHurtException(safeEnemyType, damagingEnemy.enemyType, null)) && !friendly))
                {
                    return;
                }
                if (explosive)
                {
                    Explode();
                }
                active = false;
                bool merciless = false;
                // This is sampled before damage, so a kill made by this hit still counts as a live
                // enemy for the hit stop and the pass-through choice below.
                bool wasDead = damagingEnemy.dead;
                if (playerBullet)
                {
                    damagingEnemy.hitter = bulletType;
                    if (!damagingEnemy.hitterWeapons.Contains(weaponType))
                    {
                        damagingEnemy.hitterWeapons.Add(weaponType);
                    }
                }
                else if (!friendly)
                {
                    damagingEnemy.hitter = "enemy";
                }
                else
                {
                    damagingEnemy.hitter = "projectile";
                    merciless = true;
                }
                if (boosted && !damagingEnemy.blessed && !damagingEnemy.dead)
                {
                    MonoSingleton<StyleHUD>.Instance.AddPoints(150, "ultrakill.projectileboost", sourceWeapon, damagingEnemy, -1, "", "");
                }
                bool doDamage = true;
                // Beams of one spread share hitEnemies, so an enemy struck by several of them
                // takes damage only from the first.
                if (spreaded)
                {
                    ProjectileSpread spread = GetComponentInParent<ProjectileSpread>();
                    if (spread != null)
                    {
                        if (spread.hitEnemies.Contains(damagingEnemy))
                        {
                            doDamage = false;
                        }
                        else
                        {
                            spread.hitEnemies.Add(damagingEnemy);
                        }
                    }
                }
                if (!explosive)
                {
                    if (doDamage)
                    {
                        // Player beams deal damage / 4 with force 2500, friendly beams damage / 4
                        // with force 10000, and hostile beams damage / 10 with force 100. At
                        // damage 40 and multiplier 1, that gives 10 for player or friendly beams
                        // and 4 for hostile ones.
                        if (playerBullet)
                        {
                            damagingEnemy.DeliverDamage(other.gameObject, rb.velocity.normalized * 2500f, transform.position, damage / 4f * enemyDamageMultiplier, merciless, 0f, sourceWeapon);
                        }
                        else if (friendly)
                        {
                            damagingEnemy.DeliverDamage(other.gameObject, rb.velocity.normalized * 10000f, transform.position, damage / 4f * enemyDamageMultiplier, merciless, 0f, sourceWeapon);
                        }
                        else
                        {
                            damagingEnemy.DeliverDamage(other.gameObject, rb.velocity.normalized * 100f, transform.position, damage / 10f * enemyDamageMultiplier, merciless, 0f, sourceWeapon);
                        }
                    }
                    CreateExplosionEffect();
                }
                if (keepTrail)
                {
                    KeepTrail();
                }
                if (!wasDead)
                {
                    MonoSingleton<TimeController>.Instance.HitStop(0.005f);
                }

                // The beam survives and reactivates only when it is not boosted and the part it
                // met belonged to an already dead enemy on a layer other than 11. Every other hit
                // destroys it.
                if (!(wasDead && other.gameObject.layer != 11) || boosted)
                {
                    Destroy(gameObject);
                }
                else
                {
                    active = true;
                }
            }
            else if (!hittingPlayer && (other.gameObject.layer == 8 || other.gameObject.layer == 24) && active)
            {
                Breakable breakable = other.gameObject.GetComponent<Breakable>();
                // Only pieces not limited to precision hits are broken, and only weak ones unless
                // the beam is strong.
                if (breakable != null && !breakable.precisionOnly && (breakable.weak || strong))
                {
                    breakable.Break();
                }
            }
            else if (other.gameObject.layer == 0)
            {
                Rigidbody body = other.GetComponentInParent<Rigidbody>();
                if (body != null)
                {
                    body.AddForce(transform.forward * 1000f);
                }
            }
        }

        public void NewUpdate()
        {
            if (!active) return;

            // Any overlap at all ends the beam; triggers are ignored.
            int wallHit = Physics.OverlapSphere(transform.position + transform.rotation * wallHitOffset, wallHitRadius, wallMask, QueryTriggerInteraction.Ignore).Length;
            if (wallHit != 0)
            {
                if (explosive)
                {
                    Explode();
                }
                else
                {
                    if (keepTrail)
                    {
                        KeepTrail();
                    }
                    CreateExplosionEffect();
                    Destroy(gameObject);
                }
                // Cleared after Explode or Destroy so that later calls in the same frame return at
                // the top.
                active = false;
            }
        }
    }
}
