/*
 * Keeps the interface search options in a config file under the user data path, serialized as XML
 * with the root element InterfaceSettings. MyInterfaceSettings.Save and LoadFromDefaultDirectory
 * both go through the loader, which joins the same path and file name each time.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Sandbox.Engine.Utils;
using VRage.FileSystem;

namespace Medieval
{
	[Serializable]
	[XmlRoot("InterfaceSettings")]
	public class MyInterfaceSettings
	{
		public class InterfaceSearchSettings
		{
			[XmlElement]
			[System.ComponentModel.DefaultValue(true)]
			public bool ShowAvailableOnly = true;

			[XmlElement]
			[System.ComponentModel.DefaultValue(false)]
			public bool ShowAdvancedTooltips = false;
		}

		[XmlElement]
		public InterfaceSearchSettings Search;

		public void Save() => MyInterfaceSettingsLoader.SaveToDefaultDirectory(this);
	}

	public class MyInterfaceSettingsLoader : MySerializableFileLoader<MyInterfaceSettings>
	{
		public const string FILE_NAME = "Interface.cfg";

		public static MyInterfaceSettings LoadFromDefaultDirectory()
		{
			// When Load returns null, the method builds default settings instead. These defaults
			// match the field initializers: ShowAvailableOnly is true and ShowAdvancedTooltips is
			// false.
			MyInterfaceSettings settings = Load(Path.Combine(MyFileSystem.UserDataPath, FILE_NAME));
			if(settings != null)
				return settings;

			return new MyInterfaceSettings()
			{
				Search = new MyInterfaceSettings.InterfaceSearchSettings()
				{
					ShowAdvancedTooltips = false,
					ShowAvailableOnly = true
				}
			};
		}

		public static void SaveToDefaultDirectory(MyInterfaceSettings settings) => Save(Path.Combine(MyFileSystem.UserDataPath, FILE_NAME), settings);
	}
}
