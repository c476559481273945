/*
 * Deals pulsed damage to enemies inside a lingering hazard, then shrinks it away. Start arms a
 * persistence countdown, and Update runs it down and enables the ScaleTransform when it expires.
 * ScaleComplete destroys the object. OnTriggerStay opens a pulse whenever the pulse timer has run
 * out. On the next frame, while the timer is still counting, Update closes the pulse and empties
 * the list of enemies already hit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectProphet.Behaviours.Props
{
    public class IceSpikes : ThrownAxe
    {
        public float dps;

        /// <summary>
        /// Seconds between damage pulses. Each pulse deals dps * damageRate, so dps 10 and
        /// damageRate 0.5 give 5 damage every half second.
        /// </summary>
        public float damageRate;
        public float persistenceTime;
        private float persistenceTimer;

        private float pulseTimer;

        public override void Start()
        {
            base.Start();
            // persistenceTimer counts down the persistence time; when it runs out the
            // ScaleTransform is enabled to shrink the spikes, and ScaleComplete presumably ends it.
            persistenceTimer = persistenceTime;
            scale = GetComponent<ScaleTransform>();
        }

        public override void Update()
        {
            base.Update();
            if (persistenceTimer > 0)
            {
                persistenceTimer -= Time.deltaTime;
                if (persistenceTimer <= 0 && scale != null)
                {
                    if (!scale.enabled) scale.enabled = true;
                }
            }
            // The pulse closes on the first frame after it opens, and the list used to skip repeat
            // enemies is emptied at the same time, so each enemy takes at most one hit per pulse.
            if (pulseTimer > 0)
            {
                pulseTimer -= Time.deltaTime;
                pulse = false;
                pulseHits.Clear();
            }
        }

        private ScaleTransform scale;
        private bool pulse;
        List<EnemyIdentifier> pulseHits = new List<EnemyIdentifier>();
        public void OnTriggerStay(Collider other)
        {
            if(pulseTimer <= 0)
            {
                pulseTimer = damageRate;
                pulse = true;
            }
            if(pulse)
            {
                if (other.gameObject.layer == 10 || other.gameObject.layer == 11)
                {
                    var eidid = other.GetComponentInParent<EnemyIdentifierIdentifier>();
                    var eid = eidid != null ? eidid.eid : null;
                    // A collider with no identifier adds null once, so any further colliders
                    // without an identifier are skipped for the rest of that pulse.
                    if (pulseHits.Contains(eid))
                    {
                        return;
                    }
                    else
                    {
                        pulseHits.Add(eid);
                    }
                    if (eidid != null && eid != null)
                    {
                        var col = eid.GetComponent<Collider>();
                        if (col != null && !eid.dead)
                        {
                            if (sourceWeapon != null) eid.hitter = sourceWeapon.name;
                            // The force vector is (collider position minus parent.position) times
                            // -1000, so it points from the hit collider toward parent.
                            eid.DeliverDamage(other.gameObject, (other.transform.position - parent.position) * -1000f, other.transform.position, dps * damageRate);

                            if (ignites)
                            {
                                Flammable f = eid.GetComponentInChildren<Flammable>();
                                if (f)
                                {
                                    f.Burn(2f, f.burning);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void ScaleComplete()
        {
            Destroy(gameObject);
        }
    }
}
