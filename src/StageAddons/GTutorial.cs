/*
 * Rewrites the tutorial intro. Any leftover V62 end canvas is removed, then each IntroText named
 * Page 2 gets new text, a new fade-page text and the main menu music. A Page 2 copy found in
 * DontDestroyOnLoad is destroyed along with its whole root.
 */
using BepInEx;
using ProjectProphet.Patching;
using TMPro;
using UnityEngine;

namespace ProjectProphet.StageAddons
{
    public static class GTutorial
    {
        private const string IntroText = " STATUS UPDATE: \r\n\r\n MACHINE ID:            NOT FOUND         ½\r\n LOCATION:              UNKNOWN            ½\r\n CURRENT OBJECTIVE:     RECOVER         ½½½\r\n\r\n*THE BLOOD DRIPS_½½\r\n*FROM THIS METAL FRAME_½½\r\n*and½the½sound½is½½divine_½½&";
        private const string IntroFadeText = " <color=blue>THE BLOOD DRIPS\r\n FROM THIS METAL FRAME\r\n and the sound is  divine</color>";

        public static void CalibrateTutorial()
        {
            if(V62.heresyEndCanvas != null)
            {
                V62.heresyEndCanvas.SetActive(false);
                // DestroyImmediate removes the canvas at once rather than at the end of the frame.
                UnityEngine.Object.DestroyImmediate(V62.heresyEndCanvas);
            }

            IntroText[] introTexts = Resources.FindObjectsOfTypeAll<IntroText>();
            foreach (IntroText introText in introTexts)
            {
                Debug.Log(introText.gameObject.name);
                if (introText.gameObject.name == "Page 2")
                {
                    if(introText.gameObject.scene.name == "DontDestroyOnLoad")
                    {
                        // An intro that persisted across scenes is removed.
                        Object.Destroy(introText.gameObject.transform.root.gameObject);
                        continue;
                    }

                    // Both fullString and the visible TextMeshPro text are set, so the two hold
                    // the same string.
                    introText.fullString = IntroText;
                    introText.gameObject.GetComponent<TextMeshProUGUI>().text = IntroText;
                    // The audio source is reached from the root through Intro/Audio Source, so
                    // that path must exist under the page's root.
                    introText.transform.root.Find("Intro").Find("Audio Source").GetComponent<AudioSource>().clip = MetaDatabase.resources.mainMenuMusic;
                    introText.transform.parent.Find("Page 2 NoFade").GetComponent<TextMeshProUGUI>().text = IntroFadeText;
                }
            }
        }
    }
}
