using System.Collections.Generic;
using UnityEngine;

namespace ProjectProphet.Behaviours.Props
{
    /// <summary>
    /// Lingering area that damages enemies inside it in pulses, then shrinks and destroys itself.
    /// </summary>
    public class IceSpikes : ThrownAxe
    {
        public float dps;

        public float damageRate;
        public float persistenceTime;
        private float pT;

        private float t;

        public override void Start()
        {
            base.Start();
            // pT counts down the persistence time; when it runs out the ScaleTransform is enabled
            // to shrink the spikes, and ScaleComplete presumably ends it.
            pT = persistenceTime;
            scale = GetComponent<ScaleTransform>();
        }

        public override void Update()
        {
            base.Update();
            if (pT > 0)
            {
                pT -= Time.deltaTime;
                if (pT <= 0 && scale != null)
                {
                    if (!scale.enabled) scale.enabled = true;
                }
            }
            // While the pulse cooldown runs, the pulse flag and per-pulse hit list are cleared
            // each frame, so damage happens only in the frame the pulse starts.
            if (t > 0)
            {
                t -= Time.deltaTime;
                pulse = false;
                balls.Clear();
            }
        }

        private ScaleTransform scale;
        private bool pulse;
        /// <summary>
        /// Enemies already damaged in the current pulse; an enemy with several colliders is hit
        /// once per pulse.
        /// </summary>
        List<EnemyIdentifier> balls = new List<EnemyIdentifier>();
        public void OnTriggerStay(Collider other)
        {
            if(t <= 0)
            {
                // Starting a pulse reloads the cooldown; each pulse deals dps times damageRate,
                // for example 10 dps every 0.5 s gives 5 per pulse.
                t = damageRate;
                pulse = true;
            }
            if(pulse)
            {
                if (other.gameObject.layer == 10 || other.gameObject.layer == 11)
                {
                    var eidirid = other.GetComponentInParent<EnemyIdentifierIdentifier>();
                    var eid = eidirid != null ? eidirid.eid : null;
                    if (balls.Contains(eid))
                    {
                        return;
                    }
                    else
                    {
                        balls.Add(eid);
                    }
                    if (eidirid != null && eid != null)
                    {
                        var col = eid.GetComponent<Collider>();
                        if (col != null && !eid.dead)
                        {
                            if (sourceWeapon != null) eid.hitter = sourceWeapon.name;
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
