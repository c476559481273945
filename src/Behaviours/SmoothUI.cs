/*
 * Blends an Image's color toward a target over time while leaving its alpha alone, and steps alpha
 * separately through Fade. Init must run first, since both read the cached Image.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectProphet.Behaviours
{
    public class SmoothUI : MonoBehaviour
    {
        private Image img;

        private Coroutine colorCo;

        public void Init()
        {
            img = GetComponent<Image>();
        }

        public void SetColor(Color color, float fadeTime)
        {
            // Only one blend runs at a time; a new request stops the old one partway through.
            if (colorCo != null)
                StopCoroutine(colorCo);
            colorCo = StartCoroutine(CoColor(color, fadeTime));
        }

        IEnumerator CoColor(Color newColor, float fadeTime)
        {
            float timer = fadeTime;
            WaitForEndOfFrame wait = new();
            while (timer > 0)
            {
                timer -= Time.deltaTime;
                Color curColor = img.color;
                float alpha = curColor.a;
                // Each frame closes deltaTime / fadeTime of the remaining gap, so the blend eases
                // out: with fadeTime 0.5 at 60 fps, about 3.3 percent per frame. After fadeTime
                // elapses, the color snaps to the target.
                curColor = Color.Lerp(curColor, newColor, Time.deltaTime / fadeTime);
                curColor.a = alpha;
                img.color = curColor;

                yield return wait;
            }

            Color finalColor = newColor;
            float finalAlpha = img.color.a;
            finalColor.a = finalAlpha;
            img.color = finalColor;
        }

        public void Fade(float alpha, float fadeTime)
        {
            Color curColor = img.color;
            curColor.a = Mathf.Lerp(curColor.a, alpha, Time.deltaTime / fadeTime);
            img.color = curColor;
        }
    }
}
