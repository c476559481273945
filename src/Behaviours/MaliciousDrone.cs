/*
 * Runs a short-lived explosive drone that blows up on any collision, after five seconds, or when
 * hurt by anything but a hook or a first punch. A first punch parries it: its flight is redirected
 * along the player's view, and it drifts downward from then on. Passing through a trigger can
 * damage an enemy there, and the drone survives only if that hit kills the enemy. Explode acts at
 * most once, and cantExplode turns it into a no-op.
 */
using UnityEngine;

namespace ProjectProphet.Behaviours
{
    class MaliciousDrone : MonoBehaviour
    {
        public GameObject explosion;

        public bool cantExplode;

        private Rigidbody rb;
        private EnemyIdentifier eid;

        private EnemyType type = (EnemyType)42;

        private bool parried;

        private GameObject camObj;

        private bool exploded;

        /// <summary>
        /// Update counts expireTime down from this, then calls Explode every frame; the exploded
        /// flag lets only the first call act.
        /// </summary>
        private float expireDelay = 5;
        private float expireTime;

        private bool hooked;

        private GoreZone gz;

        private void Start()
        {
            expireTime = expireDelay;
            type = (EnemyType)42;
            eid = GetComponent<EnemyIdentifier>();
            eid.enemyType = type;
            rb = GetComponent<Rigidbody>();
            camObj = MonoSingleton<PlayerTracker>.Instance.GetTarget().gameObject;
            gz = GoreZone.ResolveGoreZone(transform);
        }

        public void OnCollisionEnter(Collision collision)
        {
            Explode();            
        }

        public void OnCollisionStay(Collision collision)
        {
            Explode();
        }

        /// <summary>
        /// While true, the layer and Player-tag filter in OnTriggerEnter is bypassed.
        /// </summary>
        bool checkingForCrash;

        public void OnTriggerEnter(Collider other)
        {
            // Triggers on layers 10, 11 or 12, or tagged Player, are ignored unless a crash check
            // is already in progress. The enemy is looked up through an EnemyIdentifierIdentifier
            // first, then directly on the touched object.
            if (((other.gameObject.layer != 10 && other.gameObject.layer != 11 && other.gameObject.layer != 12 && other.gameObject.tag != "Player") || checkingForCrash) && !cantExplode)
            {
                checkingForCrash = true;
                EnemyIdentifierIdentifier eidid = other.gameObject.GetComponent<EnemyIdentifierIdentifier>();
                EnemyIdentifier enemy = (eidid != null && eidid.eid != null) ? eidid.eid : other.gameObject.GetComponent<EnemyIdentifier>();
                if (enemy != null)
                {
                    // Checking life beforehand awards the 50 style points only when this hit does
                    // the killing.
                    bool wasDead = true;
                    if (!enemy.dead)
                    {
                        wasDead = false;
                    }
                    enemy.hitter = "cannonball";
                    enemy.DeliverDamage(other.gameObject, (other.transform.position - transform.position).normalized * 100f, transform.position, 5f, true, 0f, null, false);
                    // A kill makes the enemy explode while the drone keeps flying; a surviving
                    // enemy makes the drone explode instead.
                    if (enemy == null || enemy.dead)
                    {
                        if (!wasDead)
                        {
                            MonoSingleton<StyleHUD>.Instance.AddPoints(50, "CANNONBALLED", null, null, -1, "", "");
                        }
                        if (enemy != null)
                        {
                            enemy.Explode();
                        }
                        checkingForCrash = false;
                        return;
                    }
                    else
                    {
                        Explode();
                    }
                }
                else
                {
                    checkingForCrash = false;
                }
            }
        }

        void Update()
        {
            if (expireTime > 0)
            {
                expireTime -= Time.deltaTime;
            }
            else
            {
                Explode();
            }
            if (parried)
            {
                // After a parry the drone loses about 0.33 units/s of vertical speed per physics
                // step of time, giving the parried flight the same drop at any frame rate.
                rb.AddForce(-Vector3.up / 3f * (Time.deltaTime / Time.fixedDeltaTime), ForceMode.VelocityChange);
            }
            // hooked mirrors eid.hooked, so Hooked and Unhooked run only on the frame the state
            // changes.
            if (eid && eid.hooked && !hooked)
            {
                Hooked();
            }
            else if (eid && !eid.hooked && hooked)
            {
                Unhooked();
            }
        }

        public void Hooked()
        {
            hooked = true;
        }

        public void Unhooked()
        {
            hooked = false;
        }

        public void GetHurt(Vector3 force, float multiplier)
        {
            if (eid.hitter == "hook")
            {
                return;
            }
            // Only the first punch parries; a later punch falls through to Explode. The parry
            // zeroes velocity, faces the drone along the camera, restarts the Hook animation at
            // 6.5 percent, and launches the drone at 70 units per second along the view.
            if (eid.hitter == "punch" && !parried)
            {
                parried = true;
                rb.velocity = Vector3.zero;
                transform.rotation = camObj.transform.rotation;
                Punch punch = MonoSingleton<FistControl>.Instance.currentPunch;
                punch.anim.Play("Hook", -1, 0.065f);
                MonoSingleton<TimeController>.Instance.ParryFlash();
                rb.AddForce(camObj.transform.forward * 70f, ForceMode.VelocityChange);
                return;
            }
            else
            {
                Explode();
            }
        }

        public void Explode()
        {
            if (cantExplode) 
            {
                return;
            }
            // Unity defers Destroy to the end of the frame, so this flag stops repeated calls
            // within that frame from spawning more explosions. Harpoons listed in eid.drillers are
            // destroyed along with the drone.
            if (!exploded && gameObject.activeInHierarchy)
            {
                exploded = true;
                GameObject boom = Instantiate(explosion, transform.position, Quaternion.identity);
                boom.transform.SetParent(gz.goreZone, true);
                if (eid.drillers.Count > 0)
                {
                    foreach (Harpoon harpoon in eid.drillers)
                    {
                        Destroy(harpoon.gameObject);
                    }
                }
                Destroy(base.gameObject);
                return;
            }
        }
    }
}
