/*
 * Accepts TCP connections on a background thread, registers each in the shared list and starts a
 * receive thread for it. Every new connection first gets a random seed, and links that are not
 * clients also get a ready signal that starts the server-to-server handshake.
 */
using System.Net;
using System.Net.Sockets;

namespace IgniteEngine.Networking
{
	public class NetworkServer(NetworkConnectionType type)
	{
		public readonly List<NetworkConnection> Connections = new();

		public void Listen(string ip, ushort port, int backlog)
		{
			var listener = new TcpListener(IPAddress.Parse(ip), port);

			listener.Start(backlog);
			Debug.Log("Listening on " + ip + ":" + port + ".");

			new Thread(() =>
			{
				while (true)
				{
					var connection = new NetworkConnection(type) { Server = this, Socket = listener.AcceptSocket() };
					// Next(499) gives 0 to 498, a valid index into the 499-byte table.
					var seed = (ushort)Random.Shared.Next(499);
					var message = new NetworkMessage(NetworkCommand.NC_MISC_SEED_ACK);

					lock (Connections) Connections.Add(connection);

					message.Write(seed);
					message.Send(connection);
					// The seed goes out unmasked because server-side sends skip the XOR; setting
					// it afterwards affects only the decoding of incoming bytes.
					connection.SetSeed(seed);

					if (type != NetworkConnectionType.Client) new NetworkMessage(NetworkCommand.NC_MISC_S2SCONNECTION_RDY).Send(connection);

					new Thread(connection.Receive).Start();
				}
			}).Start();
		}
	}
}
