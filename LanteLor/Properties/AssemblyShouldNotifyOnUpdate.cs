/*
 * Assembly-level attribute that carries one boolean flag.
 */
using System;

namespace LanteLor.Properties
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyShouldNotifyOnUpdateAttribute : Attribute
    {
        public bool ShouldNotifyOnUpdate { get; private set; }
        /// <summary>
        /// When no argument is passed, the flag is false.
        /// </summary>
        public AssemblyShouldNotifyOnUpdateAttribute(bool value = false) => ShouldNotifyOnUpdate = value;
    }
}
