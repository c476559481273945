/*
 * Reworks the credits sequence and the revolver pickup, then swaps the options menu logo. The
 * "Credits 1" activators take over the activation lists of "Credits 2", and "Credits 2" is rewired
 * to show one cloned, retexted credit line. The stage prefab is then loaded so its first child can
 * serve as the pickup model.
 */
using BepInEx;
using ProjectProphet.Patching;
using System;
using TMPro;
using ULTRAKILL.Cheats;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace ProjectProphet.StageAddons
{
    public static class G01
    {
        [StageAddon(1)]
        public static void IntoTheFire()
        {
            if(V62.heresyEndCanvas != null)
                UnityEngine.Object.Destroy(V62.heresyEndCanvas);

            ObjectActivator[] creditList = GameObject.Find("Credits 1").GetComponents<ObjectActivator>();

            ObjectActivator[] uncreditList = GameObject.Find("Credits 2").GetComponents<ObjectActivator>();

            // These array references are copied before the second object's lists are replaced
            // below, so "Credits 1" keeps the original credit objects.
            creditList[0].events.toActivateObjects = uncreditList[0].events.toActivateObjects;
            creditList[1].events.toDisActivateObjects = uncreditList[1].events.toDisActivateObjects;

            GameObject discordHandle = uncreditList[0].events.toActivateObjects[0].gameObject;
            GameObject firstText = UnityEngine.Object.Instantiate(discordHandle, discordHandle.transform.parent);
            firstText.GetComponentInChildren<TextMeshProUGUI>().text = "A <color=orange>SPECIAL EDITION</color> BY JORDAN \"<color=orange>NIGHTOWL</color>\" VALE";
            uncreditList[0].events.toActivateObjects = new GameObject[] { firstText };
            // Both events now share one array that holds only the clone, so the same object is
            // shown and later hidden.
            uncreditList[1].events.toDisActivateObjects = uncreditList[0].events.toActivateObjects;

            GameObject stage = Utils.LoadAndInstantiateStage("01");


            GameObject pickupModel = stage.transform.GetChild(0).gameObject;

            Transform revolverPickUp = GameObject.Find("RevolverPickUp").transform;
            revolverPickUp.GetComponent<BoxCollider>().size = new Vector3(2, 2, 5.5f);
            revolverPickUp.GetChild(0).gameObject.SetActive(false);

            // Passing true keeps the model where the prefab placed it in world space instead of
            // snapping it to the pickup's origin.
            pickupModel.transform.SetParent(revolverPickUp, true);

            GameObject optionsMenu = UnityEngine.Object.FindObjectOfType<OptionsMenuToManager>().gameObject;
            foreach(Transform t in optionsMenu.transform)
            {
                Utils.Log(t.gameObject.name);
            }
            // Child indices 3, 2 and 0 follow the options menu hierarchy, so a change in its child
            // order reaches another object or throws.
            Transform logo = optionsMenu.transform.GetChild(3);
            logo = logo.GetChild(2);
            logo = logo.GetChild(0);
            logo.GetComponent<UnityEngine.UI.Image>().sprite = MetaDatabase.resources.logo;
        }
    }
}
