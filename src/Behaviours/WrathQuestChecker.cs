/*
 * On Start, reads the save slot's progress. When levelOrigin is 51, 52 or 53 and the matching
 * wrath switch is set, it enables levelOffObject and disables levelOnObject. Other values, or an
 * unset switch, leave both objects unchanged.
 */
using ProjectProphet.Patching;
using UnityEngine;

namespace ProjectProphet.Behaviours
{
    public class WrathQuestChecker : MonoBehaviour
    {
        public int levelOrigin;
        public GameObject levelOnObject;
        public GameObject levelOffObject;

        public void Start()
        {
            // Progress is read only once at Start; a later change to the save does not update the
            // objects.
            ProphetProgress prog = Utils.ReadSaveSlot();

            bool wrathCheck = false;
            switch (levelOrigin)
            {
                case 51:
                    wrathCheck = prog.wrathSwitch1;
                    break;
                case 52:
                    wrathCheck = prog.wrathSwitch2;
                    break;
                case 53:
                    wrathCheck = prog.wrathSwitch3;
                    break;
            }

            if (wrathCheck)
            {
                levelOffObject.SetActive(true);
                levelOnObject.SetActive(false);
            }
        }
    }
}
