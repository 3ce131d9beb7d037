/*
 * Generic delegate with three inputs by value and a fourth by ref, which the handler may change.
 */
namespace Licensing
{
	internal delegate TResult TransformHandler<T1, T2, T3, T4, TResult>(T1 arg1, T2 arg2, T3 arg3, ref T4 arg4);
}
