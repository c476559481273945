using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectProphet.Patching
{
    /// <summary>
    /// Attribute used to mark tips to be ran at a specific point in time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class TipOfTheDay : Attribute
    {
        /// <summary>
        /// Scene name used when the tip is not keyed by stage number.
        /// </summary>
        public string sceneOverride;
        public int stage;
        private FieldInfo field;

        /// <summary>
        /// Targets a named scene instead of a stage number.
        /// </summary>
        public TipOfTheDay(string sceneOverride)
        {
            this.sceneOverride = sceneOverride;
        }

        public TipOfTheDay(int stage)
        {
            this.stage = stage;
        }

        public void SetFieldInfo(FieldInfo info)
        {
            field = info;
        }

        /// <summary>
        /// The marked field must be static; GetValue(null) reads it, and SetFieldInfo must run
        /// first.
        /// </summary>
        public string GetTipOfTheDay()
        {
            return (string)field.GetValue(null);
        }
    }
}
