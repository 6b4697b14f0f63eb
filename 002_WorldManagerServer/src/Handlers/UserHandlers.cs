/*
 * Carries a login from announcement to world entry. A will-login request stores a pending transfer
 * with its key, name and time, and a later world-login request with the same key and name claims
 * it. Claiming removes the transfer, so each key works once, and it sets the connection's user
 * number before the avatar list is sent.
 */
using IgniteEngine;
using IgniteEngine.Networking;

namespace WorldManagerServer.Handlers
{
	internal static class UserHandlers
	{
		internal static void NC_USER_WILLLOGIN_REQ(NetworkMessage message, NetworkConnection connection)
		{
			var transfer = new NetworkTransfer { UserNo = message.ReadInt32(), UserName = message.ReadString(256), Key = message.ReadString(32), Time = Time.Milliseconds };
			var ack = new NetworkMessage(NetworkCommand.NC_USER_WILLLOGIN_ACK);

			lock (Program.Transfers) Program.Transfers.Add(transfer);

			ack.Write(transfer.Key, 32);
			ack.Write((byte)1);
			ack.Send(connection);
		}

		internal static void NC_USER_LOGINWORLD_REQ(NetworkMessage message, NetworkConnection connection)
		{
			var userName = message.ReadString(256);
			var key = message.ReadString(32);
			NetworkTransfer transfer;

			// When nothing matches, Find gives null and Remove(null) just returns false, which
			// leads to the failure reply.
			lock (Program.Transfers) Program.Transfers.Remove(transfer = Program.Transfers.Find(match => match.Key == key && match.UserName == userName));

			AvatarHandlers.Reply(connection, transfer == null ? null : AvatarHandlers.Query("SELECT slot, name, shape, hair, hair_color, face FROM avatars WHERE user_no = ? ORDER BY slot",
				connection.UserNo = transfer.UserNo), NetworkCommand.NC_USER_LOGINWORLD_ACK, NetworkCommand.NC_USER_LOGINWORLDFAIL_ACK, true);
		}

		internal static void NC_USER_NORMALLOGOUT_CMD(NetworkMessage message, NetworkConnection connection)
		{
			connection.Disconnect();
		}
	}
}
