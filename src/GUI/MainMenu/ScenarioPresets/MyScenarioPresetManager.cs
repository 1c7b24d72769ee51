/*
 * Keeps the user's scenario presets, stored as uncompressed XML .sbp files in the Presets folder
 * under user data, alongside the presets that come from definitions. The lazily created singleton
 * loads that folder once when it is created, and LoadUserPresets can reload it. Saving and
 * deleting update both the disk and the in-memory map keyed by subtype, and they raise
 * OnPresetAdded or OnPresetRemoved only when the disk operation succeeds.
 */
using System.Collections.Generic;
using System.IO;
using Sandbox.Definitions;
using VRage;
using VRage.Collections;
using VRage.FileSystem;
using VRage.Game;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ParallelWorkers;
using VRage.Utils;

namespace Medieval.GUI.MainMenu.ScenarioPresets;

public class MyScenarioPresetManager
{
	public delegate void ScenarioPresetDelegate(MyScenarioPreset preset);

	public const string PresetExtension = ".sbp";

	public static readonly string PresetsFolder = Path.Combine(MyFileSystem.UserDataPath, "Presets");

	private Dictionary<MyStringHash, MyScenarioPreset> m_userPresets = new Dictionary<MyStringHash, MyScenarioPreset>(MyStringHash.Comparer);

	private static MyScenarioPresetManager m_static = null;

	public static MyScenarioPresetManager Static
	{
		get
		{
			if (m_static == null)
			{
				m_static = new MyScenarioPresetManager();
			}
			return m_static;
		}
	}

	public event ScenarioPresetDelegate OnPresetAdded;

	public event ScenarioPresetDelegate OnPresetRemoved;

	private MyScenarioPresetManager()
	{
		LoadUserPresets();
	}

	public void LoadUserPresets()
	{
		m_userPresets.Clear();
		try
		{
			string presetFolder = PresetsFolder;
			if (!Directory.Exists(presetFolder))
			{
				return;
			}
			// Files are parsed in parallel, so writes to the shared map take a lock. A file that
			// fails to deserialize is skipped, and when two files share one subtype, whichever
			// finishes last wins.
			Workers.ForEach(new List<string>(Directory.EnumerateFiles(presetFolder, "*.sbp")), delegate(string file)
			{
				MyObjectBuilder_ScenarioPreset deserialized = null;
				try
				{
					if (!MyObjectBuilderSerializer.DeserializeXML<MyObjectBuilder_ScenarioPreset>(file, out deserialized))
					{
						return;
					}
				}
				catch
				{
					return;
				}
				MyScenarioPreset loadedPreset = new MyScenarioPreset();
				loadedPreset.Init(deserialized, MyModContext.BaseGame);
				lock (m_userPresets)
				{
					m_userPresets[loadedPreset.Id.SubtypeId] = loadedPreset;
				}
			}).ExecuteOrWait();
		}
		catch
		{
		}
	}

	public IEnumerable<MyScenarioPreset> ScenarioPresets
	{
		get
		{
			// Definition presets are yielded first, followed by user presets.
			foreach (MyScenarioPreset scenarioPreset in MyDefinitionManager.GetOfType<MyScenarioPreset>())
			{
				yield return scenarioPreset;
			}
			foreach (MyScenarioPreset userPreset in m_userPresets.Values)
			{
				yield return userPreset;
			}
		}
	}

	public void SavePreset(MyObjectBuilder_ScenarioPreset preset)
	{
		if (preset.Id.IsNull())
		{
			// A preset without an id gets one whose subtype is its display name, and that subtype
			// also becomes the file name.
			preset.Id = new SerializableDefinitionId(MyObjectBuilderType.Parse("MyObjectBuilder_ScenarioPreset"), preset.DisplayName);
		}
		MyScenarioPreset savedPreset = new MyScenarioPreset();
		savedPreset.Init(preset, MyModContext.BaseGame);
		if (MyObjectBuilderSerializer.SerializeXML(Path.Combine(PresetsFolder, preset.Id.SubtypeId + ".sbp"), compress: false, preset))
		{
			m_userPresets[savedPreset.Id.SubtypeId] = savedPreset;
			this.OnPresetAdded?.Invoke(savedPreset);
		}
	}

	public void DeletePreset(MyScenarioPreset preset)
	{
		// Default presets and presets not in the map are left alone. The entry is removed only if
		// the file existed and was deleted; if the delete throws, both the file and the map stay
		// unchanged.
		if (!preset.IsDefault && m_userPresets.ContainsKey(preset.Id.SubtypeId))
		{
			string path = Path.Combine(PresetsFolder, preset.Id.SubtypeId + ".sbp");
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
					m_userPresets.Remove(preset.Id.SubtypeId);
					this.OnPresetRemoved?.Invoke(preset);
				}
			}
			catch
			{
			}
		}
	}

	public MyScenarioPreset GetUserPreset(MyDefinitionId id)
	{
		foreach (MyScenarioPreset userPreset in m_userPresets.Values)
		{
			if (userPreset.Id == id)
			{
				return userPreset;
			}
		}
		return null;
	}
}
