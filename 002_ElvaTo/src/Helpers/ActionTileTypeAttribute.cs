/*
 * Attribute that carries a view Type; it can go on any target, at most once per target, and is
 * inherited.
 */
using System;

namespace ElvaTo.Helpers
{
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    sealed class ActionTileTypeAttribute : Attribute
    {
        public Type ActionViewType { get; private set; }

        public ActionTileTypeAttribute(Type actionViewType)
        {
            ActionViewType = actionViewType;
        }
    }
}
