/*
 * Pairs a node name with a class name for display, equality and hashing.
 */
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.Nodes
{
	public class NodesSecurityStrings
	{
		public string NodeName { get; set; }
		public string ClassName { get; set; }

		public override string ToString()
		{
			// An empty NodeName shows the KindNodes label followed by the class. For example,
			// ClassName "X" gives "KindNodes: X", and with NodeName "N" it gives "X: N".
			string className = string.IsNullOrEmpty(NodeName) ? Localization.KindNodes : ClassName;

			string nodeName = string.IsNullOrEmpty(NodeName) ? ClassName : NodeName;

			return $"{className}: {nodeName}";
		}

		public override bool Equals(object obj)
		{
			if (obj is NodesSecurityStrings)
			{
				NodesSecurityStrings ns = obj as NodesSecurityStrings;
				return ns != null
					&& ClassName == ns.ClassName
					&& NodeName == ns.NodeName;
			}
			return false;
		}

		public override int GetHashCode()
		{
			int hashCode = -1753462790;
			// Hashes the same two strings that Equals compares, so equal objects hash alike.
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(NodeName);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ClassName);
			return hashCode;
		}
	}
}
