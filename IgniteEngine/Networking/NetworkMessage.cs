/*
 * Builds outgoing messages and parses incoming ones, both starting with a two-byte command. The
 * command constructor creates only a writer and the byte-array constructor only a reader, so reads
 * belong to received messages and writes to new ones.
 */
using System.Text;

namespace IgniteEngine.Networking
{
	public class NetworkMessage
	{
		public readonly NetworkCommand Command;
		readonly MemoryStream stream = new();
		readonly BinaryReader reader;
		readonly BinaryWriter writer;

		public NetworkMessage(NetworkCommand command)
		{
			writer = new BinaryWriter(stream);
			Write((ushort)(Command = command));
		}

		public NetworkMessage(byte[] body)
		{
			reader = new BinaryReader(new MemoryStream(body));
			Command = (NetworkCommand)ReadUInt16();
		}

		public byte ReadByte() => reader.ReadByte();
		public ushort ReadUInt16() => reader.ReadUInt16();
		public int ReadInt32() => reader.ReadInt32();
		public string ReadString(int length) => Encoding.ASCII.GetString(reader.ReadBytes(length)).TrimEnd('\0');

		public void Write(byte value) => writer.Write(value);
		public void Write(ushort value) => writer.Write(value);
		/// <summary>
		/// Strings are ASCII, padded with NULs to a fixed width and cut at it, e.g. "Ann" in 20
		/// bytes is 3 letters and 17 NULs.
		/// </summary>
		public void Write(string value, int length) => writer.Write(Encoding.ASCII.GetBytes(value.PadRight(length, '\0')), 0, length);

		public void Send(NetworkConnection connection) => connection.Send(stream.ToArray());
	}
}
