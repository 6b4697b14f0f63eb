/*
 * Gives milliseconds since system start, unaffected by clock changes, for measuring ages.
 */
namespace IgniteEngine
{
	public static class Time
	{
		public static long Milliseconds => Environment.TickCount64;
	}
}
