/*
 * Generic event handler whose argument wraps a value of type T.
 */
using System;

namespace Net.Shared.Helpers
{
    public delegate void SvEventHandler<T>(object sender, EventArgs<T> e);
}
