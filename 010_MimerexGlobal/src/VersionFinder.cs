using System;
using System.Reflection;


namespace Mimerex.Global
{
	/// <summary>
	/// Formats an assembly version as text.
	/// </summary>
	public static class VersionFinder
    {
		/// <summary>
		/// Vežme verziu zo zostavy a vráti ju s formátou: Major.Minor.Build
		/// </summary>
		/// <param name="assembly"></param>
		/// <returns>string</returns>
		public static string GetProductVersion(Assembly assembly)
		{
			var version = assembly.GetName().Version;
			return version == null ? string.Empty : $"{version.Major}.{version.Minor}.{version.Build}";
		}
	}
}
