/*
 * Loads the stage prefab and moves its LighthouseIndoors under the scene's cabin interiors group.
 * It hides the original lighthouse island, a tower piece and the house. Activating the prefab
 * shop's obac activator sets wrathSwitch2 in the save slot.
 */
using ProjectProphet.Patching;
using UnityEngine;

namespace ProjectProphet.StageAddons
{
    public static class V52
    {
        [StageAddon(52, false)]
        public static void OceanSecret()
        {
            GameObject stage = Utils.LoadAndInstantiateStage("52");

            // Assigning parent directly keeps the interior's world placement.
            stage.transform.Find("LighthouseIndoors").transform.parent = GameObject.Find("GlobalLights (3)").transform.Find("Cabin Interiors");

            Transform outsideObjects = GameObject.Find("OutdoorsObjects").transform.Find("Lighthouse").transform;
            outsideObjects.Find("Tower").Find("Cylinder (1)").gameObject.SetActive(false);

            outsideObjects.Find("Island").gameObject.SetActive(false);

            GameObject house = outsideObjects.Find("House").gameObject;
            // The house stays active with its renderer and collider off, so its children stay
            // active except the two hidden below.
            house.GetComponent<MeshRenderer>().enabled = false;
            house.GetComponent<BoxCollider>().enabled = false; // Disable collider
            house.transform.Find("LargeDoorSmallest Variant (1)").gameObject.SetActive(false);
            house.transform.GetChild(0).gameObject.SetActive(false);

            MonoSingleton<CameraController>.Instance.cam.useOcclusionCulling = false;
            stage.transform.Find("InsideHouse").Find("Shop").Find("Canvas").Find("Main Menu").Find("obac")
                .gameObject.GetComponent<ObjectActivator>().events.onActivate.AddListener(() =>
            {
                // Read, set one flag and write back, so the other fields read from the slot are
                // saved with it.
                ProphetProgress progress = Utils.ReadSaveSlot();
                progress.wrathSwitch2 = true;
                Utils.WriteSaveSlot(progress);
            });
        }
    }
}
