/*
 * Switches on the configured object when a thrown axe, or a stake whose heated flag is set, enters
 * this trigger, and then disables this component.
 */
using ProjectProphet.Behaviours.Props;
using UnityEngine;

namespace ProjectProphet.Behaviours
{
    public class CrossbowBlocker : MonoBehaviour
    {
        public GameObject ActivateOnFire;

        public void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<ThrownAxe>())
            {
                Ignited();
            }

            if (other.TryGetComponent(out Stake stake))
            {
                if (stake.heated)
                {
                    Ignited();
                }
            }
        }

        private void Ignited()
        {
            // ActivateOnFire has to be assigned in the inspector, because this line dereferences
            // it with no null check.
            ActivateOnFire.SetActive(true);
            this.enabled = false;
        }
    }
}
