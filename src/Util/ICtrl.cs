/*
 * Declares a delegate type for operations that take an input, return a bool, and can replace the
 * caller's result through a ref argument.
 */
namespace Util
{
	public delegate bool AtomicOperation(object input, ref object result);
}
