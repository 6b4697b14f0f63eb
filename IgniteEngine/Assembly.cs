/*
 * Reports the name and version of the assembly the process started from.
 */
namespace IgniteEngine
{
	public static class Assembly
	{
		public static string Name => System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
		public static Version Version => System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
	}
}
