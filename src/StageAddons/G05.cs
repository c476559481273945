using ProjectProphet.Patching;
using SoundyStuff.C419;
using TMPro;
using UnityEngine;

namespace ProjectProphet.StageAddons
{
    public static class G05
    {
        [StageAddon(5)]
        public static void Cerberus()
        {
        }
    }
}
