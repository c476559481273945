/*
 * A StageAddon(5)-marked method with an empty body that changes nothing.
 */
using ProjectProphet.Patching;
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
