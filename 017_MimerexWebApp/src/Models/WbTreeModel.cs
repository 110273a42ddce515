/*
 * Node and payload shapes for a tree built as JSON. WbTreeModel nests itself through children and
 * carries a WbTreeDataModel in data. The property names are serialized as written, so renaming one
 * changes the JSON keys.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Resources;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Runtime.Intrinsics.X86;

namespace Mimerex.WebApp.Models
{
	public class WbTreeModel
	{
		public bool expanded { get; set; }
		public string key { get; set; }
		public bool lazy { get; set; }
		public string title { get; set; }
		public WbTreeDataModel data { get; set; }
		public List<WbTreeModel> children { get; set; }
	}

	public class WbTreeDataModel
	{
		public int id { get; set; }
		/// <summary>
		/// Nullable, so a node may have no parent id.
		/// </summary>
		public int? pId { get; set; }
		public bool hasChildren { get; set; }
		public string name { get; set; }
		public int order { get; set; }
		public int _nativeIndex { get; set; }
	}
}
