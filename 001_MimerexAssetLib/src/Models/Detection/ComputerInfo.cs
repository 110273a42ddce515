/*
 * Holds a computer's node ids, new-computer flag, hostname and domain, and derives a dotted full
 * name from the last two.
 */
using System.Diagnostics.CodeAnalysis;

namespace Mimerex.Asset.Lib.Models.Detection;

[SuppressMessage("Design", "CA1051:Do not declare visible instance fields", Justification = "<Pending>")]
public class ComputerInfo
{
	public int PcNodeId { get; set; }
	public int SetNodeId { get; set; }
	public bool IsNewComputer { get; set; }
	public string? Hostname { get; set; }
	public string? Domain { get; set; }

	public string Fqdn
	{
		get
		{
			// With no hostname the result is an empty string, even if Domain is set.
			if (Hostname == null) return "";
			if (Domain == null) return Hostname;
			// Hostname "pc1" with Domain "corp" gives "pc1.corp".
			return Hostname + "." + Domain;
		}
	}
}
