/*
 * Maps each command to one handler and calls it for every received message; unknown commands are
 * logged and dropped.
 */
namespace IgniteEngine.Networking
{
	public static class NetworkMessageHandler
	{
		static readonly Dictionary<NetworkCommand, Action<NetworkMessage, NetworkConnection>> handlers = new();

		/// <summary>
		/// Storing a command again replaces its earlier handler.
		/// </summary>
		public static void Store(NetworkCommand command, Action<NetworkMessage, NetworkConnection> handler) => handlers[command] = handler;

		internal static void Handle(NetworkMessage message, NetworkConnection connection)
		{
			if (handlers.TryGetValue(message.Command, out var handler)) handler(message, connection);
			else Debug.LogWarning("No handler for " + message.Command + " from a " + connection.Type + " connection.");
		}
	}
}
