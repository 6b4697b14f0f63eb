/*
 * Writes log lines to the console in a color per severity.
 */
namespace IgniteEngine
{
	public static class Debug
	{
		public static void Log(string text) => Write(ConsoleColor.Gray, text);
		public static void LogWarning(string text) => Write(ConsoleColor.Yellow, text);
		public static void LogError(string text) => Write(ConsoleColor.Red, text);
		public static void LogException(string text) => Write(ConsoleColor.Magenta, text);

		static void Write(ConsoleColor color, string text)
		{
			// The lock keeps one thread's color change, text and reset together, so concurrent
			// lines don't mix colors.
			lock (typeof(Debug))
			{
				Console.ForegroundColor = color;
				Console.WriteLine(text);
				Console.ResetColor();
			}
		}
	}
}
