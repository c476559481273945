/*
 * Stage addon for level 62. Initialize loads the stage once and wires its ObjectActivators. The
 * stabber runs LockPlayer, which freezes the player and starts HeresySequence. That sequence fires
 * twelve nails, fades audio, loads an empty scene from an asset bundle and shows the end canvas,
 * which is kept across the load. The canvas's load-slot activator runs EnterGabriel, which unloads
 * the bundle, switches the save slot and loads the tutorial scene. The gate key turns off enemy
 * spawns until the next scene unload, and the final door's opening hides one wall.
 */
using BepInEx;
using HarmonyLib;
using ProjectProphet.Patching;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Emit;
using ULTRAKILL.Cheats;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace ProjectProphet.StageAddons
{
    public static class V62
    {
        /// <summary>
        /// Set by StartCheats and read by EndCheats, so the same instance is both enabled and
        /// disabled.
        /// </summary>
        static DisableEnemySpawns enemyDisabler;

        // Heresy prefabs
        static GameObject heresyNailPrefab;
        public static GameObject heresyEndCanvas;
        /// <summary>
        /// Assigned at the end of HeresySequence; while it is non-null, Initialize does no setup.
        /// </summary>
        static AssetBundle heresyEmptyScene;

        [StageAddon(62, false)]
        public static void Initialize()
        {
            Debug.Log("Blarg");
            if (heresyEmptyScene != null)
                return;

            GameObject stage = Utils.LoadAndInstantiateStage("62");
            ObjectActivator stabber = stage.transform.Find("UnlockRoom").Find("Stabber").GetComponent<ObjectActivator>();

            heresyEndCanvas = stage.transform.Find("Canvas").gameObject;
            heresyNailPrefab = stage.transform.Find("UnlockRoom").Find("Attack").Find("ProphetEnterSequence").Find("Nail").gameObject;
            // With playOnAwake set, each clone plays its sound when NailPierce activates it.
            heresyNailPrefab.GetComponent<AudioSource>().playOnAwake = true;

            // The template is kept inactive; each nail is a clone that gets activated on its own.
            heresyNailPrefab.SetActive(false);

            // Assigning a new UnityEvent drops any listeners already on the event, so the stabber
            // runs only LockPlayer. The load-slot button below is replaced the same way, so it
            // runs only EnterGabriel. The gate key instead adds a listener, keeping its existing
            // ones.
            stabber.events.onActivate = new UnityEvent();
            stabber.events.onActivate.AddListener(LockPlayer);
            ObjectActivator loadSlot = heresyEndCanvas.transform.Find("Intro").Find("LoadSlotOBA").GetComponent<ObjectActivator>();
            loadSlot.events.onActivate = new UnityEvent();
            loadSlot.events.onActivate.AddListener(EnterGabriel);

            ObjectActivator gateKey = stage.transform.Find("Electric Gate").Find("ActivateKey").GetComponentInChildren<ObjectActivator>(true);

            gateKey.events.onActivate.AddListener(StartCheats);

            GameObject firstRoom = GameObject.Find("FirstRoom");

            firstRoom.transform.Find("Room").Find("FinalDoor").GetComponent<FinalDoor>().doors[0].onFullyOpened.AddListener(() => FinalizeScene());
            return;
        }

        /// <summary>
        /// Runs on the first scene unload after StartCheats and then unsubscribes itself, so enemy
        /// spawns stay disabled only until the current scene unloads.
        /// </summary>
        static void EndCheats(Scene arg0)
        {
            enemyDisabler.Disable();
            SceneManager.sceneUnloaded -= EndCheats;
        }

        static void StartCheats()
        {
            enemyDisabler = new DisableEnemySpawns();
            enemyDisabler.Enable();
            SceneManager.sceneUnloaded += EndCheats;
        }

        public static void FinalizeScene()
        {
            Transform ent = GameObject.Find("1 - Entryway").transform;
            Transform plat = ent.Find("Platforming");
            Transform walls = plat.Find("Walls");
            walls.Find("Cube (8)").gameObject.SetActive(false);
        }

        // Heresy

        public static void LockPlayer()
        {
            // The intro flag, movement locks, jump and dash flags, and the frozen rigidbody
            // position and rotation together hold the player still for the whole sequence.
            MonoSingleton<OptionsMenuToManager>.Instance.opm.inIntro = true;
            MonoSingleton<NewMovement>.Instance.StopSlide();
            MonoSingleton<NewMovement>.Instance.StopMovement();
            MonoSingleton<NewMovement>.Instance.LockMovementAxes();
            MonoSingleton<NewMovement>.Instance.modNoJump = true; // mod lock
            MonoSingleton<NewMovement>.Instance.modNoDashSlide = true;
            MonoSingleton<NewMovement>.Instance.rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
            // Unity's DontDestroyOnLoad works only on root objects, so the canvas is detached
            // first; it then survives the scene load in HeresySequence.
            heresyEndCanvas.transform.parent = null;
            Object.DontDestroyOnLoad(heresyEndCanvas);
            // The class is static and has no MonoBehaviour, so its coroutines run on
            // ThreadingHelper's instance.
            ThreadingHelper.Instance.StartCoroutine(HeresySequence());
        }

        static IEnumerator HeresySequence()
        {
            // Only the camera's yaw is kept, so nail offsets turn around the vertical axis alone.
            // With a yaw of 90°, the offset (0,0,1) becomes (1,0,0). Position and yaw are captured
            // once, so every later nail uses this same frame.
            Vector3 euler = Vector3.zero;
            euler.y = CameraController.Instance.transform.eulerAngles.y;
            Quaternion cameraRot = Quaternion.Euler(euler);
            Vector3 cameraPos = CameraController.Instance.transform.position;
            Vector3 startPos = new Vector3(0, -6.95f, 12.03f);
            Vector3 endPos = new Vector3(0, -4.34f, 7.5f);
            // Only this first nail travels between two different points. Each later nail has
            // endPos equal to startPos, so it only drops the 0.5 units that NailPierce subtracts
            // while it grows.
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            try
            {
                MonoSingleton<GunSetter>.Instance.forcedLoadout = new ForcedLoadout();
                MonoSingleton<GunSetter>.Instance.ResetWeapons(false);
            }
            catch { }

            // Timeline: a 5 s pause, then bursts of nails spaced 0.1 s, 0.05 s, 0.3 s and 0.1 s
            // apart, then the fade starts with a 5 s wait.
            yield return new WaitForSeconds(5);

            startPos.x = -3.1f;
            startPos.z = -1.9f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            yield return new WaitForSeconds(.1f);

            startPos.x = 4.65f;
            startPos.y = -4.85f;
            startPos.z = -1.51f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            yield return new WaitForSeconds(.05f);

            startPos.x = -2.3f;
            startPos.y = 4.64f;
            startPos.z = 6.44f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            startPos.x = 2.56f;
            startPos.y = 4.64f;
            startPos.z = 8.03f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            startPos.x = 0.37f;
            startPos.y = 4.64f;
            startPos.z = 0.93f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            yield return new WaitForSeconds(.3f);

            startPos.x = -6.45f;
            startPos.y = -3.97f;
            startPos.z = 5.73f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            startPos.y = -0.93f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            startPos.y = 1.92f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            yield return new WaitForSeconds(.1f);

            startPos.x = 6.99f;
            startPos.y = -4.77f;
            startPos.z = 5.73f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            startPos.y = -1.73f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));

            startPos.y = 1.12f;
            endPos = startPos;
            ThreadingHelper.Instance.StartCoroutine(NailPierce(cameraPos, cameraRot, startPos, endPos, .07f));
            // The fade takes about 5 s down and 5 s back up. The scene switch comes after the 5 s
            // wait below, so it lands near the point of lowest volume.
            ThreadingHelper.Instance.StartCoroutine(FadeOutAndIn());

            yield return new WaitForSeconds(5);

            CameraController.Instance.gameObject.SetActive(false);
            heresyEmptyScene = AssetBundle.LoadFromFile(Path.Combine(Utils.PackedPath, "empty.lvl"));
            // The bundle's first scene path is loaded. The canvas shown next is the one kept by
            // DontDestroyOnLoad in LockPlayer.
            SceneManager.LoadScene(heresyEmptyScene.GetAllScenePaths()[0]);
            heresyEndCanvas.SetActive(true);
        }

        static IEnumerator FadeOutAndIn()
        {
            // t counts down from 5 to 0 and then back up, and volume is t/5 of the original; at t
            // = 2.5 the volume is half. The final line restores the exact original, because the
            // last step can overshoot.
            float originalVol = AudioListener.volume;

            float max = 5;
            float t = max;

            while (t > 0)
            {
                AudioListener.volume = t / max * originalVol;
                t -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            while (t < max)
            {
                AudioListener.volume = t / max * originalVol;
                t += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            AudioListener.volume = originalVol;
        }

        static IEnumerator NailPierce(Vector3 cameraPos, Quaternion cameraRot, Vector3 startPos, Vector3 endPos, float duration)
        {
            GameObject nail = Object.Instantiate(heresyNailPrefab);
            Transform nailTsf = nail.transform;

            // Each clone starts with the material's _Fill property at 0.
            nail.GetComponent<MeshRenderer>().material.SetFloat("_Fill", 0);

            nail.SetActive(true);

            // The offsets are rotated by the captured yaw, moved to the captured camera position,
            // and the end point is lowered by 0.5.
            startPos = cameraRot * startPos;
            endPos = cameraRot * endPos;

            startPos += cameraPos;
            endPos += cameraPos;

            endPos.y -= 0.5f;

            Vector3 startScale = new Vector3(1, .5f, 1);
            Vector3 endScale = new Vector3(1, 1.6f, 1);

            nailTsf.position = startPos;
            // Aims the nail's forward axis at the player and then adds 90° of local pitch. The
            // loop below only moves and scales the nail, so this orientation holds for the whole
            // flight.
            nailTsf.LookAt(NewMovement.Instance.transform.position, Vector3.up);
            Vector3 rot = nailTsf.localEulerAngles;
            rot.x += 90;
            nailTsf.localEulerAngles = rot;

            float t = 0;
            // duration is in seconds; with .07 the nail arrives within a
            // few frames. The last step can go past 1, which Vector3.Lerp clamps.
            while (t < duration)
            {
                t += Time.deltaTime;
                nailTsf.position = Vector3.Lerp(startPos, endPos, t / duration);
                // Height grows from 0.5 to 1.6 while width and depth stay at 1; halfway through,
                // it is 1.05.
                nailTsf.localScale = Vector3.Lerp(startScale, endScale, t / duration);
                yield return null;
            }

            // Runs after the flight ends, so the twelve nails of HeresySequence call this twelve
            // times, each with 10.
            Utils.HurtButDontKill(10);
        }

        public static void EnterGabriel()
        {
            // Unloading with true also unloads the assets loaded from the bundle.
            if (heresyEmptyScene != null)
                heresyEmptyScene.Unload(true);

            // The save slot is switched before the scene load, so the tutorial scene loads with
            // that slot already active.
            GameProgressSaver.SetSlot(UniversalPatches.GabrielSlotNumber);
            SceneHelper.LoadScene("Tutorial", false);
        }
    }
}
