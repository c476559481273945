/*
 * Spawns a prefab at a chosen transform's pose on a fixed interval, giving the ThrownAxe on the
 * spawned object's first child the parent Props.Stake's source weapon. Hit makes that stake
 * parryable: a parry spawns an explosion and deactivates the stake. Start caches the stake, so the
 * other methods depend on it having run.
 */
using UnityEngine;

namespace ProjectProphet.Behaviours {
    public class SmokeSpawner : MonoBehaviour {
        public GameObject hitExplosion;
        public float timeBetweenSpawns;
        public GameObject prefab;
        public Transform inheretTsf;
        public int maxSpawns;
        ParticleSystem particles;
        int spawns;
        float time;
        Props.Stake stake;

        public void Start() {
            stake = GetComponentInParent<Props.Stake>();
            particles = GetComponent<ParticleSystem>();
            if (inheretTsf == null)
                inheretTsf = transform;
            time = timeBetweenSpawns;
            // Zero means no limit; with int.MaxValue the spawn-count check in Update effectively
            // never fires.
            if (maxSpawns == 0)
                maxSpawns = int.MaxValue;
            spawns = 0;
        }

        public void SmokeSpawn() {
            var smoke = Instantiate(prefab, inheretTsf.position, inheretTsf.rotation);
            var smokeAx = smoke.transform.GetChild(0).GetComponent<ThrownAxe>();
            smokeAx.sourceWeapon = stake.sourceWeapon;
        }

        private void Parry() {
            Instantiate(hitExplosion, base.transform.position,
                Quaternion.identity);
            stake.gameObject.SetActive(false);
        }

        public void Hit() {
            ParryReceiver par = stake.gameObject.AddComponent<ParryReceiver>();
            par.onParry = new UnityEngine.Events.UnityEvent();
            par.onParry.AddListener(Parry);
        }

        public void Update() {
            time -= Time.deltaTime;
            if (time < 0) {
                time = timeBetweenSpawns;
                SmokeSpawn();
                spawns++;
                // Destroy(this) removes only this component, so spawning stops but the object
                // stays alive.
                if (spawns >= maxSpawns)
                    Destroy(this);
            }
        }
    }
}
