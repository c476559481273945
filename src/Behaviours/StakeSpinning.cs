/*
 * A Cannonball variant used as the break stake. After LaunchTowardsPlayer it arcs toward the
 * player, pulled by extra gravity and a steering force, until NewLaunch sends it straight along
 * its facing at speed. When launched, it rebounds off steep surfaces on layer 8 or 24. Shallower
 * hits, or any hit while it is not launched, spawn the ground shockwave and break it. Launches
 * made while fewer than three launches and rebounds have occurred raise its damage and the damage
 * per second of the spikes it spawns.
 */
using UnityEngine;

namespace ProjectProphet.Behaviours {
    public class StakeSpinning : Cannonball {
        public float extraGravity = 9f;

        /// <summary>
        /// Used by Corrective as a constant acceleration toward the player.
        /// </summary>
        public float correctiveForce = 3f;
        public GameObject reboundFX;
        bool launchingTowardsPlayer;
        /// <summary>
        /// Grows by 0.1 per early launch and is added to the spawned IceSpikes dps.
        /// </summary>
        float additionalDamage = 0f;

        public void FixedUpdate() {
            RaycastHit hit;

            // Adds a downward acceleration of 9 m/s² every physics step on top of gravity, so a
            // stake that is not launched falls in a short arc.
            rb.AddForce(Vector3.down * extraGravity, ForceMode.Acceleration);

            // Steering stays on until NewLaunch clears launchingTowardsPlayer.
            if (launchingTowardsPlayer) Corrective();

            // The velocity is overwritten every step, so gravity and steering do not bend a
            // launched path.
            if (launched)
                rb.velocity = transform.forward * speed;

            // The sweep looks ahead only by this step's travel, and it needs both
            // physicsCannonball and a shockwave prefab.
            if (physicsCannonball &&
                groundHitShockwave &&
                rb.velocity.magnitude > 0f &&
                rb.SweepTest(rb.velocity.normalized, out hit, rb.velocity.magnitude * Time.fixedDeltaTime) &&
                (hit.transform.gameObject.layer == 8 || hit.transform.gameObject.layer == 24)) {
                float dot = Vector3.Dot(hit.normal, Vector3.up);

                // The rebound effect is placed 0.1 off the surface. The return skips this step's
                // hitEnemies pruning.
                if (dot < 0.5f && launched) {
                    GameObject fx = Instantiate(reboundFX, hit.point + hit.normal * 0.1f, Quaternion.identity);
                    fx.transform.up = hit.normal;
                    Rebound(hit.normal);
                    return;
                } else {
                    // NewBreak(false) is used here because the spikes were just spawned.
                    SpawnSpikes();
                    NewBreak(false);
                }
            }

            if (hitEnemies.Count <= 0) return;
            // Walks backward so that RemoveAt does not skip entries. It drops destroyed enemies
            // and those more than 20 units away.
            for (int i = hitEnemies.Count - 1; i >= 0; i--)
                if (hitEnemies[i] == null ||
                    Vector3.Distance(transform.position, hitEnemies[i].transform.position) > 20f) hitEnemies.RemoveAt(i);
        }

        private void SpawnSpikes() {
            GameObject instance = Instantiate(groundHitShockwave, transform.position, Quaternion.identity);
            if (instance.TryGetComponent(out PhysicalShockwave shockwave)) {
                // Force scales with impact speed: at 30, it is 10000 + 2400 = 12400.
                shockwave.force = 10000f + rb.velocity.magnitude * 80f;
            }

            if (instance.TryGetComponent(out Explosion explosion)) {
                explosion.sourceWeapon = sourceWeapon;
            }

            if (instance.TryGetComponent(out Props.IceSpikes spike)) {
                Utils.Log($"Adding dps: {additionalDamage}");
                spike.dps += additionalDamage;
            }
        }

        public void NewBreak(bool shatter = true) {
            // With sisy set, the stake is knocked up at 25 instead of breaking. Otherwise, broken
            // lets the break happen only once.
            if (sisy) {
                checkingForBreak = false;
                launched = false;
                launchable = false;
                rb.useGravity = true;
                rb.velocity = Vector3.up * 25f;
                MonoSingleton<CameraController>.Instance.CameraShake(1f);
                if (breakEffect) {
                    Instantiate(breakEffect, transform.position, transform.rotation);
                }

                sisy.SwingStop();
            } else if (!broken) {
                broken = true;
                if (breakEffect) {
                    Instantiate(breakEffect, transform.position, transform.rotation);
                }

                if (shatter) {
                    SpawnSpikes();
                }

                Destroy(gameObject);
            }
        }

        public void LaunchTowardsPlayer() {
            Vector3 finalVelocity = Vector3.up * 20f;
            Vector3 playerPos = MonoSingleton<NewMovement>.Instance.transform.position;
            // Adds the offset from the stake to the player: stake at the origin and player at (10,
            // 0, 0) give (10, 20, 0).
            finalVelocity += -(transform.position - playerPos);

            rb.velocity = finalVelocity;
            ghostCollider = true;
            launchingTowardsPlayer = true;
        }

        public void Corrective() {
            Vector3 finalForce = Vector3.zero;
            Vector3 playerPos = MonoSingleton<NewMovement>.Instance.transform.position;
            // The direction is normalized, so the pull has the same strength at any distance.
            finalForce += -(transform.position - playerPos).normalized;
            rb.AddForce(finalForce * correctiveForce, ForceMode.Acceleration);
        }

        public void Rebound(Vector3 normal) {
            if (TryGetComponent(out Spin spin)) spin.enabled = true;
            // Clearing launched hands the body back to gravity and the extra downward pull, so it
            // arcs away from the surface.
            launched = false;
            rb.useGravity = true;
            currentBounces++;
            // Bounces straight up at 25 and eight units out along the surface normal.
            Vector3 finalVelocity = Vector3.up * 25f;
            finalVelocity += normal * 8;
            rb.velocity = finalVelocity;
            ghostCollider = true;
        }

        public void NewLaunch() {
            // Ignored unless launchable. Clearing hitEnemies lets enemies that were already struck
            // be hit again.
            if (launchable) {
                launchingTowardsPlayer = false;
                if (TryGetComponent(out Spin spin)) spin.enabled = false;
                launched = true;
                rb.isKinematic = false;
                rb.useGravity = false;
                col.isTrigger = true;
                hitEnemies.Clear();
                InstaBreakDefenceCancel();

                // currentBounces counts both rebounds and launches, so at most three bonuses apply
                // in total.
                if (currentBounces < 3) {
                    damage += 1;
                    additionalDamage += 0.1f;
                }

                currentBounces++;

                if (sisy) sisy.GotParried();
            }
        }
    }
}
