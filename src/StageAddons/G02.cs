/*
 * Loads the stage prefab and turns the first WeaponPickUp found into a crossbow pickup. Its
 * children and Animator are removed, the prefab's crossbow model is parented in their place, and
 * the weapon field is set through Harmony's Traverse.
 */
using ProjectProphet.Patching;
using UnityEngine;

namespace ProjectProphet.StageAddons
{
    public static class G02
    {
        [StageAddon(2)]
        public static void PlaceCrossbow()
        {
            GameObject stage = Utils.LoadAndInstantiateStage("02");
            GameObject finalRevolver = Resources.FindObjectsOfTypeAll<WeaponPickUp>()[0].gameObject;

            foreach (Transform t in finalRevolver.transform)
            {
                GameObject.Destroy(t.gameObject);
            }

            GameObject.Destroy(finalRevolver.GetComponent<Animator>());

            Transform crossbowTransform = stage.transform.Find("CrossbowPickup");
            crossbowTransform.SetParent(finalRevolver.transform);
            crossbowTransform.localPosition = Vector3.zero;
            crossbowTransform.localRotation = Quaternion.identity;
            // Relative to the pickup, X and Y become 20/3 (about 6.67) and Z becomes 5.
            crossbowTransform.localScale = new Vector3(20f / 3f, 20f / 3f, 5f);

            HarmonyLib.Traverse assRefField = HarmonyLib.Traverse.Create(finalRevolver.GetComponent<WeaponPickUp>())
                .Field("weapon");
            Utils.SetAssRefField(MetaDatabase.resources.crossbow[0], assRefField);
        }
    }
}
