/*
 * Loads the stage prefab, places it in the Unrotated copy of the hologram room and hides two of
 * that room's walls. The holograms from both the Unrotated and Rotated room copies, and the
 * Rotated glass case, are collected by name. A breakable's activator in the prefab is detached,
 * and when it fires FinalizeShip hides those objects and sets wrathSwitch3 in the save slot.
 */
using ProjectProphet.Patching;
using UnityEngine;

namespace ProjectProphet.StageAddons
{
    public static class V53
    {
        [StageAddon(53, false)]
        public static void ShipSecret()
        {
            GameObject stage = Utils.LoadAndInstantiateStage("53");
            GameObject gabeHologram = null, upsideDownHologram = null, upsideDownGlass = null; 

            GameObject[] gameObjects = Resources.FindObjectsOfTypeAll<GameObject>();

            // The switch is the ObjectActivator on the second object that breaking the electricity
            // box activates.
            ObjectActivator toggleSwitch = stage.transform.Find("UnrotatedSecret").Find("SecretRoom").Find("ElectricityBox")
                .Find("Breakable").gameObject.GetComponent<Breakable>().activateOnBreak[1].GetComponent<ObjectActivator>();

            toggleSwitch.gameObject.transform.parent = null;

            foreach(GameObject go in gameObjects)
            {
                if (go.name == "Unrotated")
                {
                    Transform secretTransform = go.transform.Find("5 - Hologram Room");
                    gabeHologram = secretTransform.Find("5 Nonstuff").Find("Decorations").Find("Hologram").gameObject;
                    stage.transform.parent = secretTransform.Find("5 Stuff");
                    // The prefab is activated only after it has been placed under 5 Stuff.
                    stage.SetActive(true);

                    Transform walls = secretTransform.Find("5 Nonstuff").Find("Walls");

                    walls.GetChild(2).gameObject.SetActive(false);
                    walls.GetChild(8).gameObject.SetActive(false);
                }
                else if (go.name == "Rotated")
                {
                    Transform secretTransform = go.transform.Find("5 - Hologram Room");
                    upsideDownGlass = secretTransform.Find("5 Stuff").Find("Glasscase").gameObject;
                    upsideDownHologram = secretTransform.Find("5 Nonstuff").Find("Decorations").Find("Hologram Master").gameObject;
                }
            }

            MonoSingleton<CameraController>.Instance.cam.useOcclusionCulling = false;
            // The lambda captures the three locals, so it uses the objects found by the loop, and
            // any room that was not found leaves its value null.
            toggleSwitch.events.onActivate.AddListener(() => FinalizeShip(gabeHologram, upsideDownHologram, upsideDownGlass));
        }

        public static void FinalizeShip(GameObject hologram1, GameObject hologram2, GameObject glass)
        {
            hologram1.SetActive(false);
            hologram2.SetActive(false);
            hologram2.transform.GetChild(0).gameObject.SetActive(false);
            hologram2.transform.GetChild(1).gameObject.SetActive(false);
            glass.SetActive(false);

            ProphetProgress progress = Utils.ReadSaveSlot();
            progress.wrathSwitch3 = true;
            Utils.WriteSaveSlot(progress);
        }
    }
}
