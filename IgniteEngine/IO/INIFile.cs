using Microsoft.Extensions.Configuration;

namespace IgniteEngine.IO
{
	public class INIFile
	{
		readonly IConfigurationSection section;

		public INIFile(string path, string section)
		{
			this.section = new ConfigurationBuilder().AddIniFile(path).Build().GetSection(section);
		}

		public string GetString(string key) => section[key];
		public ushort GetUInt16(string key) => ushort.Parse(section[key]);
	}
}
