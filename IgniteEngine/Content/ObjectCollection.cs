/*
 * Declares an empty generic class with no members or behavior.
 */
namespace IgniteEngine.Content
{
	public class ObjectCollection<T> { }
}
