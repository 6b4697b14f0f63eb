/*
 * Reports the process's CPU and memory use.
 */
using System.Diagnostics;

namespace IgniteEngine
{
	public static class Profiler
	{
		/// <summary>
		/// Averages over the process lifetime and across cores, e.g. 20 s of CPU time over 100 s on
		/// 2 cores gives 10.
		/// </summary>
		public static int CPUUsage => (int)(100 * Process.GetCurrentProcess().TotalProcessorTime / (DateTime.Now - Process.GetCurrentProcess().StartTime) / Environment.ProcessorCount);
		/// <summary>
		/// Shifting by 20 turns the working set into whole mebibytes, rounded down.
		/// </summary>
		public static long RAMUsage => Environment.WorkingSet >> 20;
	}
}
