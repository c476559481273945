/*
 * Restyles the Testament shop with new music and ballad text, then empties the first weapon slot.
 * Shops are matched by name among all ShopZone objects, inactive ones included.
 */
using ProjectProphet.Patching;
using TMPro;
using UnityEngine;

namespace ProjectProphet.StageAddons
{
    public static class G0S
    {
        private const string BalladI = "<color=blue>As I sink deeper below\r\n\r\nKnowing there is no water to swallow,\r\n\r\nI feel each and all parts of me\r\n\r\nCalling your name</color>";


        public static void SomethingWicked()
        {
            Debug.Log("0S...");

            ShopZone[] shopZones = Resources.FindObjectsOfTypeAll<ShopZone>();
            foreach (ShopZone shopZone in shopZones)
            {
                if (shopZone.gameObject.name == "Testament Shop")
                {
                    // The shop's first child holds its music source, and the replaced clip starts
                    // playing at once.
                    AudioSource shopZoneMusic = shopZone.transform.GetChild(0).GetComponent<AudioSource>();

                    shopZoneMusic.clip = MetaDatabase.resources.testamentMusic;
                    shopZoneMusic.Play();


                    // The title and body texts are children 0 and 1 of this nested object.
                    Transform texts = shopZone.transform.Find("Canvas").Find("Border").GetChild(0).GetChild(0);



                    TextMeshProUGUI title = texts.GetChild(0).GetComponent<TextMeshProUGUI>();
                    title.text = "BALLAD I";

                    TextMeshProUGUI body = texts.GetChild(1).GetComponent<TextMeshProUGUI>();
                    body.text = BalladI;

                }
            }

            // Only the first slot-1 object is destroyed, but Clear then removes every slot-1
            // entry.
            GameObject.Destroy(MonoSingleton<GunControl>.Instance.slot1[0]);
            MonoSingleton<GunControl>.Instance.slot1.Clear();
        }
    }
}
