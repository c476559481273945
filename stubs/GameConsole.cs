// Stand-in for the game's console: the container object that the mod hides.
using UnityEngine;

namespace GameConsole
{
    public class Console : MonoSingleton<Console>
    {
        public GameObject consoleContainer;
    }
}
