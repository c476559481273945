/*
 * Adds a secret sequence to the stage. The stage prefab is loaded with its EmergencyPower object
 * hidden, and the lights and renderers of two named rooms are gathered. When the prefab's switch
 * activates, FinalizeFlood sets the save flag, enables a DisableEnemySpawns cheat, shuts down a
 * sentry encounter and a tunnel door, and darkens the gathered lights and emissive materials. The
 * cheat is stored in a static field so DisableFloodCheat can disable it on the next scene unload
 * and then unsubscribe itself.
 */
using ProjectProphet.Patching;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using ULTRAKILL.Cheats;

namespace ProjectProphet.StageAddons
{
    public static class V51
    {
        /// <summary>
        /// FinalizeFlood creates this disabler and DisableFloodCheat disables it after a scene
        /// unloads.
        /// </summary>
        private static DisableEnemySpawns floodSpawnDisabler;

        [StageAddon(51, false)]
        public static void FloodSecret()
        {
            GameObject stage = Utils.LoadAndInstantiateStage("51");

            List<Light> lights = new();
            List<MeshRenderer> emissiveObjects = new();

            GameObject powerOutage = stage.transform.Find("EmergencyPower").gameObject;
            powerOutage.SetActive(false);

            // This runs after EmergencyPower is disabled and without includeInactive, so lights
            // under that object are not gathered and keep their intensity.
            lights.AddRange(stage.GetComponentsInChildren<Light>());

            Transform sentryMovements = null;

            // Every GameObject is searched, inactive ones included, and both branches gather with
            // includeInactive so that lights in disabled children are also darkened.
            GameObject[] gameObjects = Resources.FindObjectsOfTypeAll<GameObject>();
            foreach (GameObject go in gameObjects)
            {
                if (go.name == "3 - Sentry Entry")
                {
                    Transform manipulated = go.transform.Find("3 Nonstuff");
                    sentryMovements = go.transform.Find("3 Stuff");

                    manipulated.Find("Lights").GetChild(0).gameObject.SetActive(false);
                    manipulated.Find("Walls").GetChild(21).gameObject.SetActive(false);
                    manipulated.Find("Walls").Find("Cube (6)").gameObject.SetActive(false);


                    lights.AddRange(go.GetComponentsInChildren<Light>(true));
                    emissiveObjects.AddRange(go.GetComponentsInChildren<MeshRenderer>(true));

                    continue;
                }

                if (go.name == "4 - Water Processing Chamber")
                {
                    lights.AddRange(go.GetComponentsInChildren<Light>(true));
                    emissiveObjects.AddRange(go.GetComponentsInChildren<MeshRenderer>(true));

                    continue;
                }
            }

            // The switch is the first ObjectActivator under the prefab, inactive ones included.
            ObjectActivator toggleSwitch = stage.GetComponentInChildren<ObjectActivator>(true);
            // The lambda captures the lists themselves, so ToArray runs when the switch fires and
            // uses the list contents at that moment.
            toggleSwitch.events.onActivate.AddListener(() => FinalizeFlood(lights.ToArray(), emissiveObjects.ToArray()));

            MonoSingleton<CameraController>.Instance.cam.useOcclusionCulling = false;
        }

        private static void FinalizeFlood(Light[] lights, MeshRenderer[] grids)
        {
            Utils.Log("Reading Progress...");
            // The slot is read, wrathSwitch1 is set and the whole object is written back; the log
            // lines report whether the read returned null.
            ProphetProgress progress = Utils.ReadSaveSlot();
            Utils.Log("Is Progress Null? " + (progress == null));
            progress.wrathSwitch1 = true;
            Utils.Log("Setting Progress " + (progress == null));
            Utils.WriteSaveSlot(progress);
            Utils.Log("Progress Over " + (progress == null));

            DisableEnemySpawns spawnDisabler = new();
            // The disabler is enabled and stored before the sceneUnloaded handler is added, so the
            // field is already set whenever the handler runs.
            spawnDisabler.Enable();
            floodSpawnDisabler = spawnDisabler;

            SceneManager.sceneUnloaded += DisableFloodCheat;

            #region Flood Exclusive Lore, Dissonance, etc.

            try
            {
                // If any object in this chain is missing the call throws, and the empty catch
                // skips the whole sentry block.
                Transform sentryTransform = GameObject.Find("3 - Sentry Entry").transform.Find("3 Stuff(Clone)");

                // When the trigger holds an ActivateArena, only the trigger is hidden; otherwise
                // the enemy group's waves are ended and the group itself is hidden.
                if (sentryTransform.Find("Trigger").gameObject.GetComponent<ActivateArena>() != null)
                {
                    sentryTransform.Find("Trigger").gameObject.SetActive(false);
                }
                else
                {
                    GameObject enemySpawns = sentryTransform.Find("Enemies").gameObject;
                    
                    if (enemySpawns)
                    {
                        ActivateNextWave wave = enemySpawns.GetComponent<ActivateNextWave>();
                        if(wave)
                            wave.EndWaves();

                        enemySpawns.SetActive(false);
                    }
                }
            }
            catch { }

            // This lookup sits outside any try block, so if "Tunnel Final (1)" is missing it
            // throws and the rest of FinalizeFlood does not run.
            Transform tunnelVistaTransform = GameObject.Find("Tunnel Final (1)").transform.Find("Tunnel A");

            try
            {
                tunnelVistaTransform.Find("Tunnel Light").gameObject.SetActive(false);
                tunnelVistaTransform.Find("Door Light").gameObject.SetActive(false);
            }
            catch { }

            try
            {
                GameObject originalDoorObject = tunnelVistaTransform.Find("CircularDoor (A)").gameObject;
                originalDoorObject.transform.Find("NoPass").gameObject.SetActive(false);
                originalDoorObject.transform.Find("Opener").gameObject.SetActive(false);

                originalDoorObject.GetComponent<Door>().LockClose();
                originalDoorObject.GetComponent<Door>().Lock();

                // Renderer.materials returns per-renderer material instances, so only this door's
                // glow is zeroed and the shared material is left as it was.
                originalDoorObject.transform.Find("CircularDoorObject").gameObject.GetComponent<MeshRenderer>()
                    .materials[0].SetFloat("_EmissiveIntensity", 0f);
            }
            catch { }

            try
            {
                GameObject overwrittenDoorObject = GameObject.Find("CircularDoor");

                overwrittenDoorObject.transform.Find("CircularDoorObject").gameObject.GetComponent<MeshRenderer>()
                    .materials[0].SetFloat("_EmissiveIntensity", 0f);
            }
            catch { }

            #endregion

            #region Level Surroundings (Lights and Emissive Objects)

            // The null checks skip lights and renderers destroyed since they were gathered.
            foreach (Light light in lights)
            {
                if (light != null)
                    light.intensity = 0;
            }

            foreach (MeshRenderer renderer in grids)
            {
                if (renderer == null)
                    continue;

                foreach (Material grid in renderer.materials)
                {
                    // A renderer with any LaserGrid material is hidden, and emission is still
                    // zeroed on every one of its materials.
                    if (grid.name.Contains("LaserGrid"))
                        renderer.gameObject.SetActive(false);

                    grid.SetFloat("_EmissiveIntensity", 0);
                }
            }

            #endregion

            #region Fog and Sewage

            // This turns fog off in the render settings of the active scene.
            RenderSettings.fog = false;

            #endregion
        }

        private static void DisableFloodCheat(Scene arg0)
        {
            Utils.Log("Disable cehets :)");
            // Runs on the first scene unload after the switch fires, and removing itself keeps
            // later unloads from touching the disabler.
            floodSpawnDisabler.Disable();

            SceneManager.sceneUnloaded -= DisableFloodCheat;
        }
    }
}
