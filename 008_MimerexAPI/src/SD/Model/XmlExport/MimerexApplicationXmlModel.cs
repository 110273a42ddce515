/*
 * Defines the XmlSerializer shape for exported applications: a MimerexApplication root with a
 * ModelVersion attribute and a list of Application elements, each with its settings and scripts.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimerex.API.Common.Model.CustomApps.XmlModels
{
	[XmlRoot("MimerexApplication")]
	public class MimerexApplicationXmlModel
	{
		protected const string ActualModelVersion = "1";

		/// <summary>
		/// Defaults to ActualModelVersion, so new objects serialize as version 1; reading a
		/// document that has the attribute replaces the default.
		/// </summary>
		[XmlAttribute]
		public string ModelVersion { get; set; } = ActualModelVersion;

		[XmlArrayItem("Application")]
		public List<ApplicationXmlModel> Applications { get; set; }
	}

	public class ApplicationXmlModel
	{
		/// <summary>
		/// XmlIgnore keeps NewApplicationId out of XML in both directions.
		/// </summary>
		[XmlIgnore] public int NewApplicationId { get; set; }
		[XmlAttribute] public int id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public int Version { get; set; }
		public System.Guid? UniqueId { get; set; }

		[XmlArrayItem("Setting")]
		public SettingsXmlModel[] AdvancedSettings { get; set; }

		/// <summary>
		/// Starts as an empty array, unlike AdvancedSettings, so an Application read without a
		/// Scripts element still has a non-null Scripts.
		/// </summary>
		[XmlArrayItem("Script")]
		public ScriptXmlModel[] Scripts { get; set; } = new ScriptXmlModel[0];
	}

	public class ScriptXmlModel
	{
		[XmlAttribute] public int id { get; set; }
		public string Name { get; set; }
		public string Code { get; set; }
		public bool IsLibCode { get; set; }
		public string Codesign { get; set; }
	}

	/// <summary>One advanced setting of an application: the property's name and its value.</summary>
	public class SettingsXmlModel
	{
		public string Name { get; set; }
		public string Value { get; set; }
	}
}
