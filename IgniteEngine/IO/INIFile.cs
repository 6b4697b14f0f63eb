/*
 * Reads values from one section of an INI file loaded once at construction.
 */
using Microsoft.Extensions.Configuration;

namespace IgniteEngine.IO
{
	public class INIFile(string path, string section)
	{
		readonly IConfigurationSection section = new ConfigurationBuilder().AddIniFile(path).Build().GetSection(section);

		public string GetString(string key) => section[key];
		/// <summary>
		/// Throws when the key is missing or is not a number from 0 to 65535.
		/// </summary>
		public ushort GetUInt16(string key) => ushort.Parse(section[key]);
	}
}
