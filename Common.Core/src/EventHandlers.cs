/*
 * Generic event delegates with a typed sender and one or two typed arguments.
 */
namespace Common.Core
{
    public delegate void EventHandler<in TSender, in TArgs>(TSender sender, TArgs args);
    public delegate void EventHandler<in TSender, in TArg1, in TArg2>(TSender sender, TArg1 arg1, TArg2 arg2);
}
