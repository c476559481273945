/*
 * Holds tip texts as static strings, each tagged with TipOfTheDay under a key. The endless tip
 * uses a name as its key and the campaign tips use numbers. Rich-text color tags highlight key
 * words inside each string.
 */
using BepInEx.Configuration;
using ProjectProphet.Patching;

namespace ProjectProphet.StageAddons
{
    public static class PreludeTips
    {
        #region ENDLESS

        /// <summary>
        /// This is the only tip keyed by a string rather than a number.
        /// </summary>
        [TipOfTheDay("Endless")]
        public static string Cybergrind = 
            "If blown too far off the arena, <color=#00FFFF>JUSTICE's</color> secondary fire is a good way to get back.";


        #endregion

        #region CAMPAIGN

        [TipOfTheDay(2)]
        public static string PreludeFirst =
            "While the SWORD's primary swing fires projectiles, it also serves as a <color=orange>melee attack</color> that <color=orange>deals extra damage</color> to close enemies.";

        /// <summary>
        /// The \n\n adds a blank line between the two paragraphs of the tip.
        /// </summary>
        [TipOfTheDay(3)]
        public static string PreludeSecond =
            "You can cancel JUSTICE's secondary fire <color=orange>with Jump</color>, <color=orange>Slide</color> or your <color=orange>primary fire</color>.\n\nWhen cancelled, you <color=orange>pertain the momentum granted</color> by the secondary fire.";

        [TipOfTheDay(4)]
        public static string PreludeThird =
            "MAGIC'S RED'S secondary fire, after piercing the environment, can be <color=orange>punched</color> to cause a <color=orange>large explosion</color>.";

        [TipOfTheDay(5)]
        public static string PreludeCerberus =
            "GLITTERFREEZE's secondary stake can be <color=orange>parried</color> while or after leeching off of an enemy.\n\nUse this to <color=orange>chain together multiple attacks</color> with one stake.";

        #endregion

        #region 11

        /// <summary>
        /// Key 11 is the only one outside the 2 to 5 range used in the campaign region.
        /// </summary>
        [TipOfTheDay(11)]
        public static string EarlyAccess =
            "<color=red>Y O U ' R E   N O T\nS U P P O S E D   T O   B E   H E R E .</color>";

        #endregion
    }
}
