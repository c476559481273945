/*
 * Finds every ShopZone named Sandbox Shop or Garry Shop, inactive ones included, and switches its
 * music to the testament track.
 */
using ProjectProphet.Patching;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace ProjectProphet.StageAddons
{
    public class GConstruct
    {
        public static void PlayTestamentMusic()
        {
            ShopZone[] shopZones = Resources.FindObjectsOfTypeAll<ShopZone>();
            foreach (ShopZone shopZone in shopZones)
            {
                if(shopZone.transform.gameObject.name == "Sandbox Shop" || shopZone.transform.gameObject.name == "Garry Shop")
                {
                    // Play starts the new clip from its beginning.
                    shopZone.music.clip = MetaDatabase.resources.testamentMusic;
                    shopZone.music.Play();
                }
            }
        }
    }
}
