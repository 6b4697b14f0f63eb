/*
 * Carries length-framed messages over one TCP socket. The socket is either an outbound link that
 * keeps retrying until it connects or one accepted by a server. Bodies are XORed against a
 * 499-byte table starting at the seed: outbound links apply it when sending and server-side ones
 * when receiving, so only traffic toward the server is masked. Each received frame is parsed and
 * handed to its handler on the receive thread.
 */
using System.Net.Sockets;

namespace IgniteEngine.Networking
{
	public class NetworkConnection(NetworkConnectionType type)
	{
		static readonly byte[] XorTable = new BinaryReader(typeof(NetworkConnection).Assembly.GetManifestResourceStream("IgniteEngine.Networking.XorTable.bin")).ReadBytes(499);

		public readonly NetworkConnectionType Type = type;
		internal NetworkServer Server;
		internal Socket Socket;
		/// <summary>
		/// -1 leaves bodies unmasked until a seed arrives.
		/// </summary>
		int seed = -1;
		public int UserNo;

		public void Connect(string ip, ushort port)
		{
			new Thread(() =>
			{
				while (Socket == null)
				{
					try
					{
						Socket = new TcpClient(ip, port).Client;
					}
					catch
					{
						Debug.LogWarning("The " + Type + " at " + ip + ":" + port + " is down, retrying.");
						Thread.Sleep(5000);
					}
				}

				Receive();
			}).Start();
		}

		public void SetSeed(ushort seed) => this.seed = seed;

		public void Disconnect()
		{
			Socket.Close();

			if (Server != null) lock (Server.Connections) Server.Connections.Remove(this);
		}

		internal void Send(byte[] body)
		{
			if (Server == null) Xor(body);

			// Bodies under 256 bytes get a one-byte length; longer ones get 0 followed by a
			// little-endian ushort, e.g. 300 bytes gives 0, 44, 1.
			Socket.Send(body.Length < 256 ? [(byte)body.Length, .. body] : [0, (byte)body.Length, (byte)(body.Length >> 8), .. body]);
		}

		internal void Receive()
		{
			try
			{
				var reader = new BinaryReader(new NetworkStream(Socket));

				while (true)
				{
					int length = reader.ReadByte();
					var body = reader.ReadBytes(length == 0 ? reader.ReadUInt16() : length);

					if (Server != null) Xor(body);

					NetworkMessageHandler.Handle(new NetworkMessage(body), this);
				}
			}
			catch { }

			// Any read or handler failure, including the peer closing the socket, ends the loop
			// and removes the connection.
			Disconnect();
		}

		void Xor(byte[] body)
		{
			// The seed advances with every byte and wraps at the table length, so masking must see
			// bytes in wire order; e.g. seed 498 uses entry 498 and then wraps to 0.
			for (int i = 0; seed >= 0 && i < body.Length; i++, seed = (seed + 1) % XorTable.Length) body[i] ^= XorTable[seed];
		}
	}
}
