using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectProphet.Patching
{
    /// <summary>
    /// Attribute used to mark methods to be ran at a certain stages.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class StageAddon : Attribute
    {
        public int stage;
        /// <summary>
        /// Whether the add-on runs in the special mode or the normal mode.
        /// </summary>
        public bool gabe;
        private MethodInfo method;

        /// <summary>
        /// A main stage, run in the special mode.
        /// </summary>
        public StageAddon(int stage) : this(stage, true)
        {
        }

        public StageAddon(int stage, bool duringGabrielMode)
        {
            this.stage = stage;
            gabe = duringGabrielMode;
        }

        public void SetMethodInfo(MethodInfo info)
        {
            method = info;
        }

        public void RunAddon()
        {
            method.Invoke(null,null);
        }
    }
}
