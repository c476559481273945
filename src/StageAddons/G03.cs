/*
 * Loads the stage prefab, removes breakable scenery and swaps the first weapon pickup for a
 * crossbow in the same way as the stage 2 addon. It then rewrites two hud messages to describe the
 * crossbow and strips the boss arena's breakable cover so the prefab's LegaBreaker can sit in its
 * place. Both gore zones are found by name and used by the later Find calls, which throw if either
 * zone was not found.
 */
using ProjectProphet.Patching;
using UnityEngine;
using HarmonyLib;

namespace ProjectProphet.StageAddons
{
    public static class G03
    {
        [StageAddon(3)]
        public static void PlaceCrossbowAndBreaker()
        {
            GameObject stage = Utils.LoadAndInstantiateStage("03");
            // FindObjectsOfTypeAll also returns inactive objects, so rooms that are not yet
            // enabled still match by name.
            GoreZone[] gors = Resources.FindObjectsOfTypeAll<GoreZone>();
            Transform totalGore = null;
            Transform bossGore = null;
            // If two zones share a name, the later one overwrites the earlier, so the last match
            // is used.
            foreach (GoreZone gor in gors)
            {
                if (gor.gameObject.name == "Most of the Stuff")
                {
                    totalGore = gor.transform;
                }
                else if (gor.gameObject.name == "Boss Arena Contents")
                {
                    bossGore = gor.transform;
                }
            }

            // Destroys NeoBreakable, makes room look less clean
            Object.Destroy(totalGore.Find("NeoBreakable").gameObject);

            // Obtain Breakable for Room 7, if we destroy it (as opposed to its child that contains a full room) enemies may spawn outside
            Object.Destroy(totalGore.parent.Find("7 Nonstuff").Find("Leading Hallway").Find("Afterbreak").gameObject);

            ///////////////////////////////////////////////////////////////////////////////////////


            GameObject finalRevolver = Resources.FindObjectsOfTypeAll<WeaponPickUp>()[0].gameObject;

            foreach (Transform t in finalRevolver.transform)
            {
                // Object.Destroy is deferred to the end of the frame, so destroying children while
                // enumerating the transform skips none of them.
                Object.Destroy(t.gameObject);
            }

            Object.Destroy(finalRevolver.GetComponent<Animator>());

            Transform crossbowTransform = stage.transform.Find("CrossbowPickup");

            crossbowTransform.SetParent(finalRevolver.transform);
            crossbowTransform.localPosition = Vector3.zero;
            crossbowTransform.localRotation = Quaternion.identity;
            crossbowTransform.localScale = new Vector3(20f / 3f, 20f / 3f, 5f);

            Traverse assRefField = Traverse.Create(finalRevolver.GetComponent<WeaponPickUp>())
                .Field("weapon");
            // Traverse reaches the weapon field by name, and the first crossbow resource is
            // written into it through the project's helper.
            Utils.SetAssRefField(MetaDatabase.resources.crossbow[0], assRefField);

            HudMessage[] hudMessagesRaw = Resources.FindObjectsOfTypeAll<HudMessage>();
            foreach (HudMessage hudMessage in hudMessagesRaw)
            {
                if (hudMessage.gameObject.name == "Cube (3)")
                {
                    hudMessage.message = "<color=#00ffff>CROSSBOW</color>: Secondary fire's smokestream also ignites projectiles";
                }
                else if (hudMessage.transform.parent.gameObject.name == "Spot Light")
                {
                    // The text is split so that message ends with an opening orange tag and
                    // message2 begins with the closing tag, so whatever the message shows between
                    // the two parts is coloured orange.
                    hudMessage.message = "<color=#00ffff>CROSSBOW</color>: Press '<color=orange>";
                    hudMessage.message2 = "</color>' to launch an ignited stake that fires a flaming stream of smoke.";
                }
            }
            ///////////////////////////////////////////////////////////////////////////////////////

            Transform bossNeos = bossGore.Find("NeoBreakable");
            // Destroy secondary NeoBreakables
            Object.Destroy(bossNeos.Find("NeoBreakable (1)").gameObject);
            Object.Destroy(bossNeos.Find("Plane").gameObject);
            Object.Destroy(bossNeos.Find("Quad (1)").gameObject);

            // Remove the arena's Breakable and collider
            Object.Destroy(bossNeos.GetComponent<Breakable>());
            Object.Destroy(bossNeos.GetComponent<BoxCollider>());

            // Destroy excess objects other than the fight cube
            foreach (Transform neo in bossNeos.Find("GameObject"))
            {
                if (neo.gameObject.name == "Cube")
                    continue;
                Object.Destroy(neo.gameObject);
            }
            Transform LegaBreaker = stage.transform.Find("LegaBreaker");
            // Assigning parent directly keeps the world pose, so the local position and rotation
            // are then reset to centre LegaBreaker on the arena object with a 90-degree turn
            // around Y.
            LegaBreaker.parent = bossNeos;
            LegaBreaker.transform.localPosition = Vector3.zero;
            LegaBreaker.transform.localRotation = Quaternion.Euler(0, 90, 0);
        }
    }
}
