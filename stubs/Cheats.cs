// Stand-in for the game's cheats namespace: the switches the mod reads and the spawn blocker it turns on and off.
namespace ULTRAKILL.Cheats
{
    public static class NoWeaponCooldown
    {
        public static bool NoCooldown;
    }

    public static class PauseTimedBombs
    {
        public static bool Paused;
    }

    public class DisableEnemySpawns
    {
        /// <summary>
        /// Whether enemy spawns are blocked.
        /// </summary>
        public static bool SpawnsDisabled;

        public void Enable() => SpawnsDisabled = true;

        public void Disable() => SpawnsDisabled = false;
    }
}
