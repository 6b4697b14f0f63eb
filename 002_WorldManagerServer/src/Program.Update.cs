namespace WorldManagerServer
{
	internal partial class Program
	{
		// Drops the logins announced more than 30 seconds ago.
		private static void Update(long now)
		{
			lock (Transfers) Transfers.RemoveAll(transfer => now - transfer.Time > 30000);
		}
	}
}
