/*
 * Handles link setup and time messages: it stores the XOR seed a peer sends, answers a server's
 * ready signal with a connection request, logs whether that link was accepted and replies to time
 * requests.
 */
using IgniteEngine;
using IgniteEngine.Networking;

namespace WorldManagerServer.Handlers
{
	internal static class MiscHandlers
	{
		internal static void NC_MISC_SEED_ACK(NetworkMessage message, NetworkConnection connection)
		{
			connection.SetSeed(message.ReadUInt16());
		}

		internal static void NC_MISC_S2SCONNECTION_RDY(NetworkMessage message, NetworkConnection connection)
		{
			new NetworkMessage(NetworkCommand.NC_MISC_S2SCONNECTION_REQ).Send(connection);
		}

		internal static void NC_MISC_S2SCONNECTION_ACK(NetworkMessage message, NetworkConnection connection)
		{
			var error = message.ReadUInt16();

			if (error == 0) Debug.Log("The " + connection.Type + " accepted the link.");
			else Debug.LogError("The " + connection.Type + " refused the link with error " + error + ".");
		}

		internal static void NC_MISC_GAMETIME_REQ(NetworkMessage message, NetworkConnection connection)
		{
			var now = DateTime.Now;
			var ack = new NetworkMessage(NetworkCommand.NC_MISC_GAMETIME_ACK);

			// Local hour, minute and second go out as one byte each, e.g. 14:05:09 becomes 14, 5,
			// 9.
			foreach (var part in new[] { now.Hour, now.Minute, now.Second }) ack.Write((byte)part);

			ack.Send(connection);
		}
	}
}
