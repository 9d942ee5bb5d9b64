/*
 * Priority filter modes: all priorities, a minimum, or a maximum.
 */
namespace ElvaTo.Core.Const
{
    public enum PriorityFilter
    {
        All = 0,
        Minimum = 1,
        Maximum = 2
    }
}
