/*
 * Creates and deletes a user's avatar slots through SQL and answers with a success or failure
 * message built from the returned rows. Query runs one parameterized statement under a lock on the
 * shared connection, and Reply writes the rows' column values in order, so each statement's column
 * list sets the reply layout.
 */
using System.Data;
using IgniteEngine.Networking;

namespace WorldManagerServer.Handlers
{
	internal static class AvatarHandlers
	{
		internal static void NC_AVATAR_CREATE_REQ(NetworkMessage message, NetworkConnection connection)
		{
			var slot = message.ReadByte();

			// A user number of 0, which stays until a world login sets it, or a slot above 5 skips
			// the insert and fails. Otherwise the name and the four bytes are read in argument
			// order, which must match the request layout.
			Reply(connection, connection.UserNo == 0 || slot > 5 ? null : Query("INSERT INTO avatars VALUES (?, ?, ?, ?, ?, ?, ?) RETURNING slot, name, shape, hair, hair_color, face",
				connection.UserNo, slot, message.ReadString(20), message.ReadByte(), message.ReadByte(), message.ReadByte(), message.ReadByte()), NetworkCommand.NC_AVATAR_CREATESUCC_ACK, NetworkCommand.NC_AVATAR_CREATEFAIL_ACK);
		}

		internal static void NC_AVATAR_ERASE_REQ(NetworkMessage message, NetworkConnection connection)
		{
			Reply(connection, Query("DELETE FROM avatars WHERE user_no = ? AND slot = ? RETURNING slot", connection.UserNo, message.ReadByte()), NetworkCommand.NC_AVATAR_ERASESUCC_ACK, NetworkCommand.NC_AVATAR_ERASEFAIL_ACK);
		}

		// Null when the SQL fails or there is no database (a null ODBC can't be locked).
		internal static DataRowCollection Query(string sql, params object[] values)
		{
			try
			{
				lock (Program.ODBC)
				{
					var command = Program.ODBC.CreateCommand();
					var table = new DataTable();

					command.CommandText = sql;

					// Parameters get no names, so each value binds to the ? placeholders by
					// position.
					foreach (var value in values) command.Parameters.AddWithValue("", value);

					table.Load(command.ExecuteReader());
					return table.Rows;
				}
			}
			catch
			{
				return null;
			}
		}

		// The rows' values, after their count when listed; else error 1.
		internal static void Reply(NetworkConnection connection, DataRowCollection rows, NetworkCommand succeeded, NetworkCommand failed, bool listed = false)
		{
			// With listed set, an empty but successful result still succeeds, e.g. an account with
			// no avatars gets a count of 0.
			var ack = new NetworkMessage(rows?.Count > 0 || listed && rows != null ? succeeded : failed);

			if (ack.Command == failed) ack.Write((ushort)1);
			else if (listed) ack.Write((byte)rows.Count);

			// Strings go out as 20-byte fields and other columns as single bytes, so a created
			// avatar gives 20 plus 5 bytes after the command.
			foreach (var value in ack.Command == failed ? [] : rows.Cast<DataRow>().SelectMany(row => row.ItemArray))
			{
				if (value is string name) ack.Write(name, 20);
				else ack.Write(Convert.ToByte(value));
			}

			ack.Send(connection);
		}
	}
}
