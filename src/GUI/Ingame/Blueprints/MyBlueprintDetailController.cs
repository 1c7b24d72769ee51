/*
 * Wraps one blueprint, either a workshop item or a local folder, and gives the blueprint screens
 * its display details, its requirements and its workshop actions. Either constructor fills in
 * cheap metadata only. RequestLoad then runs LoadBlueprintData on a worker: it parses bp.sbc
 * through LoadBlueprint, tallies the blocks into required resources, research and mods, and may
 * start a workshop query whose HandleDependenciesQuery replaces RequiredMods. Listeners learn of
 * changes through OnUpdated. Background work raises it through the game's Invoke, and user actions
 * such as favoriting, subscribing, renaming, tagging and publishing raise it directly. Folder,
 * Title, Tags and the metadata.mod file beside bp.sbc are the shared state these methods read and
 * rewrite.
 */
using Medieval.Definitions.Block;
using Medieval.GameSystems.Building;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Engine.Networking;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using VRage;
using VRage.Definitions.Block;
using VRage.FileSystem;
using VRage.Game;
using VRage.GameServices;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Block;
using VRage.ObjectBuilders.Definitions;
using VRage.ParallelWorkers;
using VRage.Utils;

namespace Medieval.GUI.Ingame.Blueprints
{
	public class MyBlueprintDetailController
	{
		/// <summary>
		/// An Id of 0 marks mods that could not be identified, and such an entry carries a
		/// localized placeholder as its Name.
		/// </summary>
		public struct RequiredMod
		{
			public ulong Id;
			public string Name;
		}

		/// <summary>
		/// Returned by UpdateTitleAndDescription. NotLocal means the folder is outside the user
		/// data path, AlreadyExists means another folder already has the new title, and
		/// FailedToSave covers an empty cleaned title or a failed write of bp.sbc.
		/// </summary>
		public enum SaveResult
		{
			OK,
			NotLocal,
			AlreadyExists,
			FailedToSave
		}

		/// <summary>
		/// Id is either a block id, for blocks whose grid data id contains "Small" (possibly a
		/// variant group's first block), or a component id. Amount is the block count or the summed
		/// component count.
		/// </summary>
		public struct RequiredResource
		{
			public MyDefinitionId Id;

			public int Amount;
		}

		private MyWorkshopItem m_workshopItem;

		/// <summary>
		/// Set only by a successful download callback; DownloadWorkshopItem skips repeat downloads
		/// while it is true unless forced.
		/// </summary>
		private bool m_isDownloaded;

		/// <summary>
		/// Holds the running dependency query and is cleared as soon as that query completes.
		/// </summary>
		private MyWorkshopQuery m_dependencyQuery;

		public MyWorkshopItem WorkshopItem => m_workshopItem;

		public string Folder
		{
			get;
			private set;
		}

		public ulong? WorkshopId
		{
			get;
			private set;
		}

		public ulong? AuthorId
		{
			get;
			private set;
		}

		public string Author
		{
			// Precedence runs from the workshop owner's persona name, to the current user's name
			// when they created the blueprint, to the stored author text, to the persona for
			// AuthorId (0 maps to a fixed built-in name), and finally to a localized label.
			get
			{
				if (m_workshopItem != null)
				{
					return MyGameService.GetPersonaName(m_workshopItem.OwnerId);
				}
				if (BlueprintData != null)
				{
					if (BlueprintData.CreatorId == MyGameService.UserId)
					{
						return MyGameService.UserName;
					}
					if (!string.IsNullOrWhiteSpace(BlueprintData.Author))
					{
						return BlueprintData.Author;
					}
				}
				if (AuthorId.HasValue)
				{
					if (AuthorId.Value == 0L)
					{
						return "Example Studios";
					}
					return MyGameService.GetPersonaName(AuthorId.Value);
				}
				if (IsLocal)
				{
					return MyTexts.GetString(MyMedievalTexts.BlueprintScreen_LocalBlueprints);
				}
				return MyTexts.GetString(MyMedievalTexts.BlueprintControl_UnknownBlueprint);
			}
		}

		public string Title
		{
			get;
			private set;
		}

		public string Thumbnail
		{
			get;
			private set;
		}

		public string Description
		{
			get;
			private set;
		}

		public string[] Tags
		{
			get;
			private set;
		}

		public DateTime LastUpdateTime
		{
			// Workshop items report their update time. Local blueprints use the folder's last
			// write time, and if reading it throws, the current time is returned instead.
			get
			{
				if (m_workshopItem != null)
				{
					return m_workshopItem.TimeUpdated;
				}
				try
				{
					return Directory.GetLastWriteTime(Folder);
				}
				catch
				{
					return DateTime.Now;
				}
			}
		}

		public float Ranking
		{
			// Local blueprints have no score, so -1 is returned for them.
			get
			{
				if (m_workshopItem != null)
				{
					return m_workshopItem.Score;
				}
				return -1f;
			}
		}

		public bool IsFavorite
		{
			get
			{
				if (m_workshopItem == null)
				{
					return false;
				}
				return m_workshopItem.IsFavorite;
			}
		}

		public bool IsSubscribed
		{
			get
			{
				if (m_workshopItem == null)
				{
					return false;
				}
				return m_workshopItem.IsSubscribed;
			}
		}

		/// <summary>
		/// This is a substring test rather than a prefix test, and a null Folder counts as not
		/// local.
		/// </summary>
		public bool IsLocal => Folder?.Contains(MyFileSystem.UserDataPath) ?? false;

		public Version Version
		{
			get;
			private set;
		}

		public IReadOnlyList<RequiredResource> RequiredResources
		{
			get;
			private set;
		}

		public IReadOnlyList<MyDefinitionId> RequiredResearch
		{
			get;
			private set;
		}

		public IReadOnlyList<RequiredMod> RequiredMods
		{
			get;
			private set;
		}

		public event Action<MyBlueprintDetailController, BlueprintRequestResult> OnUpdated;

		public MyObjectBuilder_Blueprint BlueprintData
		{
			get;
			private set;
		}

		/// <summary>
		/// Fills only the workshop metadata. The required lists stay empty until RequestLoad has
		/// parsed the blueprint file.
		/// </summary>
		public MyBlueprintDetailController(MyWorkshopItem blueprint)
		{
			Folder = blueprint.Folder;
			m_workshopItem = blueprint;
			Title = MyTexts.GetString(MyMedievalTexts.BlueprintControl_UnknownBlueprint);
			if (!string.IsNullOrWhiteSpace(blueprint.Title))
			{
				Title = blueprint.Title;
			}
			// A generic placeholder image is used until OnBlueprintDownloaded replaces it with a
			// non-empty workshop thumbnail.
			Thumbnail = "Textures/GUI/Book/QuestBook_Quest_Thumbnail.png";
			Description = blueprint.Description;
			WorkshopId = blueprint.Id;
			AuthorId = blueprint.OwnerId;
			Tags = blueprint.Tags.ToArray();
			Version = blueprint.Metadata.MaxGameVersion;
			RequiredMods = new List<RequiredMod>();
			RequiredResearch = new List<MyDefinitionId>();
			RequiredResources = new List<RequiredResource>();
		}

		public MyBlueprintDetailController(string localFolder)
		{
			Folder = localFolder;
			WorkshopId = null;
			AuthorId = null;
			Tags = new string[0];
			// Blueprints shipped under the content path get AuthorId 0, which the Author getter
			// turns into a fixed built-in name.
			if (localFolder.Contains(MyFileSystem.ContentPath))
			{
				AuthorId = 0uL;
			}
			// The title is taken from the last path segment, so ".../Blueprints/Castle" gives
			// "Castle". A trailing separator would give an empty title, and without bp.sbc the
			// Title stays null until LoadBlueprintData sets it.
			if (File.Exists(Path.Combine(Folder, "bp.sbc")))
			{
				string[] pathParts = localFolder.Split(Path.DirectorySeparatorChar);
				string title = pathParts[pathParts.Length - 1];
				Title = title;
			}
			Thumbnail = Path.Combine(localFolder, "thumb.png");
			ModMetadataFile modMetadataFile = MyModMetadataLoader.Load(Path.Combine(Folder, "metadata.mod"), true);
			if (modMetadataFile != null)
			{
				WorkshopId = modMetadataFile.WorkshopId;
				Tags = modMetadataFile.Tags?.ToArray() ?? Tags;
			}
			// The version string comes from the metadata file. Without that file the version
			// defaults to 0.0.
			Version = (modMetadataFile != null) ? new Version(modMetadataFile.MaxGameVersion) : new Version(0, 0);
			RequiredMods = new List<RequiredMod>();
			RequiredResearch = new List<MyDefinitionId>();
			RequiredResources = new List<RequiredResource>();
		}

		public void DownloadWorkshopItem(bool forceDownload = false)
		{
			// The handler is attached before Download so the callback cannot be missed.
			// OnBlueprintDownloaded detaches it again, so repeated calls do not stack handlers.
			if (m_workshopItem != null && (!m_isDownloaded || forceDownload))
			{
				m_workshopItem.ItemDownloaded += OnBlueprintDownloaded;
				m_workshopItem.Download();
			}
		}

		/// <summary>
		/// Runs on a worker thread through RequestLoad. It publishes its results by replacing whole
		/// lists and then queuing RaiseUpdate through the game's Invoke.
		/// </summary>
		private void LoadBlueprintData()
		{
			// Returns without raising OnUpdated when there is no folder to read.
			if (Folder == null && (m_workshopItem == null || string.IsNullOrWhiteSpace(m_workshopItem.Folder)))
			{
				return;
			}
			// A workshop item's folder takes priority over Folder when locating bp.sbc.
			string path = ((m_workshopItem != null) ? Path.Combine(m_workshopItem.Folder, "bp.sbc") : Path.Combine(Folder, "bp.sbc"));
			MyObjectBuilder_Blueprint blueprintBuilder = LoadBlueprint(path);
			if (blueprintBuilder == null)
			{
				return;
			}
			// The name and description stored in the file win, and the workshop values are used
			// only when the file has none.
			Title = blueprintBuilder.Name ?? m_workshopItem?.Title;
			Description = blueprintBuilder.Description ?? m_workshopItem?.Description;
			AuthorId = blueprintBuilder.CreatorId;
			ModMetadataFile modMetadataFile = MyModMetadataLoader.Load(Path.Combine(Folder, "metadata.mod"), true);
			if (modMetadataFile == null)
			{
				Version = new Version(0, 0);
			}
			else
			{
				Version = new Version(modMetadataFile.MaxGameVersion);
			}
			// Keying mods by id collapses duplicates, so a mod that appears in several ways is
			// listed once.
			Dictionary<ulong, RequiredMod> modsById = new Dictionary<ulong, RequiredMod>();
			HashSet<MyDefinitionId> researchIds = new HashSet<MyDefinitionId>(MyDefinitionId.Comparer);
			IEnumerable<MyBlockVariantsDefinition> variantsGroups = MyDefinitionManager.GetOfType<MyBlockVariantsDefinition>();
			// Declared workshop dependencies are seeded with a "loading" name that the later query
			// replaces.
			if (m_workshopItem != null)
			{
				foreach (ulong current in m_workshopItem.Dependencies)
				{
					modsById[current] = new RequiredMod
					{
						Id = current,
						Name = MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_LoadingMod)
					};
				}
			}
			Dictionary<MyDefinitionId, int> resourceCounts = new Dictionary<MyDefinitionId, int>();
			foreach (MyObjectBuilder_EntityBase entity in blueprintBuilder.SubScene.Entities)
			{
				if (entity.ComponentContainer == null)
				{
					continue;
				}
				// A container without a grid data component makes GetComponent yield null here,
				// and that entity is skipped.
				VRage.ObjectBuilders.Components.Entity.Grid.MyObjectBuilder_GridDataComponent gridData = entity.ComponentContainer.GetComponent<VRage.ObjectBuilders.Components.Entity.Grid.MyObjectBuilder_GridDataComponent>();
				if (gridData == null)
				{
					continue;
				}
				foreach (MyObjectBuilder_Block block in gridData.Blocks)
				{
					MyBuildableBlockDefinition blockDefinition = MyDefinitionManager.Get<MyBuildableBlockDefinition>(block.DefinitionId);
					// Generated blocks contribute nothing, neither resources nor research nor
					// mods.
					if (blockDefinition is MyGeneratedBlockDefinition)
					{
						continue;
					}
					// Every block without a definition maps to the same Id 0 entry, so any number
					// of missing blocks yields a single unknown-mod line.
					if (blockDefinition == null)
					{
						modsById[0uL] = new RequiredMod
						{
							Id = 0uL,
							Name = MyTexts.GetString(MyMedievalTexts.BlueprintDetail_UnknownMod)
						};
						continue;
					}
					// Research ids are unioned in a set built with the definition comparer, so
					// each locking research appears once.
					List<MyResearchDefinition> lockingResearch = MyResearchDefinition.IsLockedBy(blockDefinition.Id);
					if (lockingResearch != null)
					{
						foreach (MyResearchDefinition lockingDefinition in lockingResearch)
						{
							researchIds.Add(lockingDefinition.Id);
						}
					}
					// Small-grid blocks are counted as whole blocks, and members of a variant
					// group are counted under the group's first block. For example, two blocks
					// from the same three-variant group give one entry with Amount 2 under that
					// first block's id.
					if (blockDefinition.GridDataDefinitionId.ToString().Contains("Small"))
					{
						if (variantsGroups != null)
						{
							bool countedInGroup = false;
							foreach (MyBlockVariantsDefinition variantsGroup in variantsGroups)
							{
								if (variantsGroup.Blocks.Contains(blockDefinition))
								{
									MyDefinitionId id = variantsGroup.Blocks[0].Id;
									if (resourceCounts.ContainsKey(id))
									{
										resourceCounts[id]++;
									}
									else
									{
										resourceCounts[id] = 1;
									}
									countedInGroup = true;
									break;
								}
							}
							if (countedInGroup)
							{
								continue;
							}
						}
						MyDefinitionId blockId = blockDefinition.Id;
						if (resourceCounts.ContainsKey(blockId))
						{
							resourceCounts[blockId]++;
						}
						else
						{
							resourceCounts[blockId] = 1;
						}
					}
					else
					{
						// Other blocks add their component counts. Two blocks that each need 4 of
						// the same component give one entry with Amount 8.
						foreach (MyBuildableBlockDefinition.BlockComponent component in blockDefinition.Components)
						{
							if (resourceCounts.ContainsKey(component.Id))
							{
								resourceCounts[component.Id] += component.Count;
							}
							else
							{
								resourceCounts[component.Id] = component.Count;
							}
						}
						// The mod context is recorded only for blocks that are not small-grid,
						// keyed by its workshop item id.
						if (blockDefinition.Package is MyModContext myModContext)
						{
							modsById[myModContext.WorkshopItem.Id] = new RequiredMod
							{
								Id = myModContext.WorkshopItem.Id,
								Name = myModContext.WorkshopItem.Title
							};
						}
					}
				}
			}
			// The results are published only after the whole tally finishes. BlueprintData becomes
			// non-null only on this path, and RequestLoad relies on that.
			BlueprintData = blueprintBuilder;
			RequiredMods = new List<RequiredMod>(modsById.Values);
			RequiredResearch = new List<MyDefinitionId>(researchIds);
			List<RequiredResource> requiredResources = new List<RequiredResource>();
			foreach (KeyValuePair<MyDefinitionId, int> resourceCount in resourceCounts)
			{
				// Ids whose container definition carries the sub-block tag are dropped. Ids with
				// no container definition, such as components, are kept.
				MyContainerDefinition myContainerDefinition = MyDefinitionManager.Get<MyContainerDefinition>(resourceCount.Key);
				if (myContainerDefinition == null || !myContainerDefinition.Tags.Contains(MyBuildableBlockDefinition.SubBlockTag))
				{
					requiredResources.Add(new RequiredResource
					{
						Id = resourceCount.Key,
						Amount = resourceCount.Value
					});
				}
			}
			RequiredResources = requiredResources;
			// The query covers every collected id, including seeded dependencies and the
			// placeholder 0.
			if (modsById.Count > 0)
			{
				MyWorkshopQuery myWorkshopQuery = MyGameService.CreateWorkshopQuery();
				myWorkshopQuery.ItemIds = new List<ulong>(modsById.Keys);
				myWorkshopQuery.QueryCompleted += HandleDependenciesQuery;
				myWorkshopQuery.Run();
				m_dependencyQuery = myWorkshopQuery;
			}
			MySandboxGame.Static.Invoke(RaiseUpdate);
		}

		/// <summary>
		/// Replaces RequiredMods as a whole. After a failed call the list holds a single Id 0
		/// entry. After a successful call it lists only the items the query returned, so the
		/// placeholder names and any ids not returned drop out.
		/// </summary>
		private void HandleDependenciesQuery(MyWorkshopQuery query, MyGameServiceCallResult result)
		{
			m_dependencyQuery = null;
			List<RequiredMod> dependencyMods = new List<RequiredMod>();
			if (result != MyGameServiceCallResult.OK)
			{
				dependencyMods.Add(new RequiredMod
				{
					Id = 0uL,
					Name = MyTexts.GetString(MyMedievalTexts.BlueprintDetail_UnknownMods)
				});
			}
			else
			{
				foreach (MyWorkshopItem dependencyItem in query.Items)
				{
					dependencyMods.Add(new RequiredMod
					{
						Id = dependencyItem.Id,
						Name = dependencyItem.Title
					});
				}
			}
			RequiredMods = dependencyMods;
			MySandboxGame.Static.Invoke(RaiseUpdate);
		}

		/// <summary>
		/// Always reports OK, and the event is queued through a second Invoke.
		/// </summary>
		private void RaiseUpdate()
		{
			MySandboxGame.Static.Invoke(delegate
			{
				this.OnUpdated?.Invoke(this, BlueprintRequestResult.OK);
			});
		}

		/// <summary>
		/// Returns null when the file is missing, when deserialization fails, or on any exception,
		/// which is logged with the path.
		/// </summary>
		private MyObjectBuilder_Blueprint LoadBlueprint(string filePath)
		{
			if (!MyFileSystem.FileExists(filePath))
			{
				return null;
			}
			MyObjectBuilder_Blueprint myObjectBuilder_Blueprint;
			try
			{
				// The old container format converts only its first ship blueprint, applying prefab
				// compat before the fields are copied.
				if (IsOldFormat(filePath) && MyObjectBuilderSerializer.DeserializeXML(filePath, out MyObjectBuilder_Blueprints objectBuilder))
				{
					MyObjectBuilder_ShipBlueprintDefinition myObjectBuilder_ShipBlueprintDefinition = objectBuilder.ShipBlueprints[0];
					MyPrefabDefinition.PerformCompat(myObjectBuilder_ShipBlueprintDefinition);
					myObjectBuilder_Blueprint = new MyObjectBuilder_Blueprint
					{
						Version = new SerializableVersion(objectBuilder.Version),
						Name = myObjectBuilder_ShipBlueprintDefinition.Id.SubtypeName,
						Author = myObjectBuilder_ShipBlueprintDefinition.DisplayName,
						Description = myObjectBuilder_ShipBlueprintDefinition.Description,
						WorkshopId = myObjectBuilder_ShipBlueprintDefinition.WorkshopId,
						CreatorId = myObjectBuilder_ShipBlueprintDefinition.OwnerSteamId,
						SubScene = myObjectBuilder_ShipBlueprintDefinition.SubScene
					};
				}
				else if (!MyObjectBuilderSerializer.DeserializeXML(filePath, out myObjectBuilder_Blueprint))
				{
					return null;
				}
				// Scenes from both formats pass through the compat helper with the version read
				// from the file.
				MySandboxGame.Static.SessionCompatHelper.CheckAndFixScene(myObjectBuilder_Blueprint.SubScene, (Version)myObjectBuilder_Blueprint.Version);
			}
			catch (Exception ex)
			{
				MyLog.Default.Error("While attempting to read blueprint {0}: {1}", filePath, ex.Message);
				return null;
			}
			return myObjectBuilder_Blueprint;
		}

		/// <summary>
		/// Skips whitespace, comments and an optional XML declaration, then treats a root element
		/// named "Definitions" as the old format. Open or read errors propagate to LoadBlueprint's
		/// catch.
		/// </summary>
		private static bool IsOldFormat(string filePath)
		{
			using (Stream input = MyFileSystem.OpenRead(filePath))
			{
				XmlTextReader xmlTextReader = new XmlTextReader(input);
				xmlTextReader.Read();
				while (xmlTextReader.NodeType == XmlNodeType.Whitespace || xmlTextReader.NodeType == XmlNodeType.Comment)
				{
					xmlTextReader.Read();
				}
				if (xmlTextReader.NodeType == XmlNodeType.XmlDeclaration)
				{
					xmlTextReader.Read();
				}
				while (xmlTextReader.NodeType == XmlNodeType.Whitespace || xmlTextReader.NodeType == XmlNodeType.Comment)
				{
					xmlTextReader.Read();
				}
				if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name == "Definitions")
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Metadata tags come first, then workshop tags, then an empty array. Any exception leads
		/// to the same fallback.
		/// </summary>
		private string[] GetBlueprintTags()
		{
			try
			{
				ModMetadataFile modMetadataFile = MyModMetadataLoader.Load(Path.Combine(Folder, "metadata.mod"), true);
				if (modMetadataFile == null || modMetadataFile.Tags == null)
				{
					if (m_workshopItem != null)
					{
						return m_workshopItem.Tags.ToArray();
					}
					return new string[0];
				}
				return modMetadataFile.Tags.ToArray();
			}
			catch
			{
				if (m_workshopItem != null)
				{
					return m_workshopItem.Tags.ToArray();
				}
				return new string[0];
			}
		}

		/// <summary>
		/// Loads only when nothing has parsed yet or when forced, so a failed load is retried on
		/// the next call.
		/// </summary>
		public void RequestLoad(bool forceReload = false)
		{
			if (BlueprintData == null || forceReload)
			{
				Workers.Do(LoadBlueprintData);
			}
		}

		/// <summary>
		/// Starts no download here; it only raises OnUpdated when a workshop id is known and
		/// reports whether one was.
		/// </summary>
		public bool DownloadData()
		{
			if (!WorkshopId.HasValue)
			{
				return false;
			}
			this.OnUpdated?.Invoke(this, BlueprintRequestResult.OK);
			return true;
		}

		/// <summary>
		/// Returns false for local blueprints, which have no workshop item to change.
		/// </summary>
		public bool SetFavorite(bool favorite)
		{
			if (m_workshopItem == null)
			{
				return false;
			}
			if (favorite)
			{
				m_workshopItem.AddToFavorites();
			}
			else
			{
				m_workshopItem.RemoveFromFavorites();
			}
			this.OnUpdated?.Invoke(this, BlueprintRequestResult.OK);
			return true;
		}

		public bool SetSubscribed(bool subscribed)
		{
			if (m_workshopItem == null)
			{
				return false;
			}
			if (subscribed)
			{
				m_workshopItem.Subscribe();
			}
			else
			{
				m_workshopItem.Unsubscribe();
			}
			this.OnUpdated?.Invoke(this, BlueprintRequestResult.OK);
			return true;
		}

		public bool Publish(bool confirm = true)
		{
			// Keeps an existing item's visibility, and new publications default to public.
			MyPublishedFileVisibility desiredVisibility = m_workshopItem?.Visibility ?? MyPublishedFileVisibility.Public;
			if (!confirm)
			{
				HandlePublishing(desiredVisibility);
				return true;
			}
			MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.BlueprintDetail_WantToPublishBlueprint), MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_Publish), MyMessageBoxButtons.YesNo, type: MyMessageBoxIcon.Question, defaultButton: MyMessageBoxDefaultButton.Button1, resultCb: delegate (MyDialogResult result)
			{
				if (result == MyDialogResult.Yes)
				{
					HandlePublishing(desiredVisibility);
				}
			});
			// This check runs right after the dialog is shown, before the user answers. It returns
			// false when the blueprint has a workshop id and is not known to belong to the current
			// user.
			if (WorkshopId.HasValue && (!AuthorId.HasValue || AuthorId != MyGameService.UserId))
			{
				return false;
			}
			this.OnUpdated?.Invoke(this, BlueprintRequestResult.OK);
			return true;
		}

		/// <summary>
		/// Copies the folder, title, description and id into locals before the asynchronous upload
		/// so later edits do not affect it.
		/// </summary>
		private void HandlePublishing(MyPublishedFileVisibility visibility)
		{
			string folder = Folder;
			string title = Title;
			string description = Description;
			ulong? publishID = m_workshopItem?.Id;
			try
			{
				string path = Path.Combine(folder, "bp.sbc");
				// Rewrites bp.sbc with the current user as author and creator. Any exception here
				// shows a warning box and stops the publish.
				MyObjectBuilder_Blueprint myObjectBuilder_Blueprint = LoadBlueprint(path);
				myObjectBuilder_Blueprint.Author = MyGameService.UserName;
				myObjectBuilder_Blueprint.CreatorId = MyGameService.UserId;
				MyBlueprintManager.SaveBlueprintToFile(myObjectBuilder_Blueprint, myObjectBuilder_Blueprint.Name, true);
			}
			catch (Exception arg)
			{
				MyLog.Default.Error("Error updating blueprint: {0}", arg);
				MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.BlueprintDetail_PublishError_Message), MyTexts.GetString(MyMedievalTexts.BlueprintDetail_PublishError_Caption), MyMessageBoxButtons.OK, type: MyMessageBoxIcon.Warning, defaultButton: MyMessageBoxDefaultButton.Button1, resultCb: null);
				return;
			}
			Action<MyGuiScreenMessageBox.ResultEnum, string[]> onTagsSelected = delegate (MyGuiScreenMessageBox.ResultEnum tagsResult, string[] outTags)
			{
				// Only a YES result publishes, and any other result does nothing.
				if (tagsResult == MyGuiScreenMessageBox.ResultEnum.YES)
				{
					HashSet<string> publishTags = new HashSet<string>(outTags);
					// The Vanilla or Modded tag depends on RequiredMods at this moment, and that
					// list stays empty until RequestLoad has run.
					if (RequiredMods.Count == 0)
					{
						publishTags.Add("Vanilla");
					}
					else
					{
						publishTags.Add("Modded");
					}
					outTags = publishTags.ToArray();
					MyWorkshop.PublishBlueprintAsync(folder, title, description, publishID, outTags, visibility, delegate (MyGameServiceCallResult result, ulong publishedFileId)
					{
						if (result == MyGameServiceCallResult.OK)
						{
							// On success, the new id is written into metadata.mod (created with
							// the current game version if missing). The confirmation box opens the
							// item page in the overlay when closed, and the blueprint is
							// registered with the manager.
							AuthorId = MyGameService.UserId;
							WorkshopId = publishedFileId;
							string metadataFilePath = Path.Combine(Folder, "metadata.mod");
							MyModMetadata modMetadataFile = (MyModMetadata)MyModMetadataLoader.Load(metadataFilePath, false);
							if (modMetadataFile == null)
							{
								modMetadataFile = new MyModMetadata(MyMedievalGame.ME_VERSION);
							}
							modMetadataFile.WorkshopId = publishedFileId;
							MyModMetadataLoader.Save(metadataFilePath, modMetadataFile);
							MyMessageBox.Show(MyCommonTexts.MessageBoxTextWorldPublished, MyCommonTexts.Blueprint_Publish, MyMessageBoxButtons.OK, type: MyMessageBoxIcon.Warning, defaultButton: MyMessageBoxDefaultButton.Button1, resultCb: delegate
							{
								MyGameService.OpenOverlayUrl($"http://steamcommunity.com/sharedfiles/filedetails/?id={publishedFileId}");
							});
							MyBlueprintManager.Static.AddWorkshopBlueprint(this);
							this.OnUpdated?.Invoke(this, BlueprintRequestResult.OK);
						}
						else
						{
							MyStringId failureText = ((result == MyGameServiceCallResult.AccessDenied) ? MyCommonTexts.MessageBoxTextPublishFailed_AccessDenied : MyCommonTexts.MessageBoxTextWorldPublishFailed);
							MyMessageBox.Show(failureText, MyCommonTexts.MessageBoxCaptionWorldPublishFailed, MyMessageBoxButtons.OK, type: MyMessageBoxIcon.Error, defaultButton: MyMessageBoxDefaultButton.Button1, resultCb: null);
						}
					});
				}
			};
			// Current tags plus "blueprint" are passed straight to the callback with YES, so no
			// tag selection step takes place.
			HashSet<string> tags = new HashSet<string>(Tags);
			tags.Add("blueprint");
			onTagsSelected(MyGuiScreenMessageBox.ResultEnum.YES, tags.ToArray());
		}

		public SaveResult UpdateTitleAndDescription(string newTitle, string newDescription)
		{
			// Only blueprints under the user data path can be renamed.
			if (!IsLocal)
			{
				return SaveResult.NotLocal;
			}
			// Trims the title and strips invalid characters, and a title left empty by this
			// cleaning is rejected.
			newTitle = newTitle.Trim();
			newTitle = MyUtils.StripInvalidChars(newTitle);
			if (string.IsNullOrWhiteSpace(newTitle))
			{
				return SaveResult.FailedToSave;
			}
			string newFolder = Path.Combine(MyBlueprintManager.LocalBlueprintFolder, newTitle);
			try
			{
				// An error while checking the target folder is ignored and the rename goes ahead.
				if (newFolder != Folder && Directory.Exists(newFolder))
				{
					return SaveResult.AlreadyExists;
				}
			}
			catch
			{
			}
			// The in-memory title and description change before saving, and they stay changed even
			// when the save below fails.
			Title = newTitle;
			Description = newDescription;
			bool saved = false;
			// bp.sbc is rewritten only when it has been loaded, and the write stamps the current
			// game version.
			if (BlueprintData != null)
			{
				BlueprintData.Name = newTitle;
				BlueprintData.Description = newDescription;
				string path = Path.Combine(Folder, "bp.sbc");
				BlueprintData.Version = (SerializableVersion)MyMedievalGame.ME_VERSION;
				Version = MyMedievalGame.ME_VERSION;
				try
				{
					saved = MyObjectBuilderSerializer.SerializeXML(path, false, (MyObjectBuilder_Base)BlueprintData);
				}
				catch
				{
				}
				if (!saved)
				{
					MyLog.Default.Error("Failed to save blueprint to " + path);
					return SaveResult.FailedToSave;
				}
			}
			if (Folder != newFolder)
			{
				// If the move throws, Folder keeps its old path, and the metadata below is written
				// in the old folder.
				try
				{
					Directory.Move(Folder, newFolder);
					Folder = newFolder;
				}
				catch
				{
				}
			}
			Thumbnail = Path.Combine(Folder, "thumb.png");
			string metadataPath = Path.Combine(Folder, "metadata.mod");
			MyModMetadata modMetadataFile = (MyModMetadata)MyModMetadataLoader.Load(metadataPath, false);
			if (modMetadataFile == null)
			{
				modMetadataFile = new MyModMetadata(MyMedievalGame.ME_VERSION);
			}
			// The metadata ModId follows the new title.
			modMetadataFile.ModId = newTitle;
			MyModMetadataLoader.Save(metadataPath, modMetadataFile);
			this.OnUpdated?.Invoke(this, BlueprintRequestResult.OK);
			return SaveResult.OK;
		}

		public void SetTags(IReadOnlyCollection<string> selectedTags)
		{
			// Tags change in memory first, even when the update is later refused.
			Tags = selectedTags.ToArray();
			if (m_workshopItem != null)
			{
				// Only the owner may retag a workshop item. This changes the item's metadata tags
				// in memory, and a non-owner gets a Failed event.
				if (m_workshopItem.OwnerId == MyGameService.UserId)
				{
					m_workshopItem.Metadata.Tags = new List<string>(selectedTags);
				}
				else
				{
					this.OnUpdated?.Invoke(this, BlueprintRequestResult.Failed);
					return;
				}
			}
			else
			{
				try
				{
					// Local tags are written to metadata.mod, which is created with the current
					// game version if missing. Any error raises a Failed event.
					string path = Path.Combine(Folder, "metadata.mod");
					MyModMetadata modMetadataFile = (MyModMetadata)MyModMetadataLoader.Load(path, false);
					if (modMetadataFile == null)
					{
						modMetadataFile = new MyModMetadata(MyMedievalGame.ME_VERSION);
					}
					modMetadataFile.Tags = new List<string>(selectedTags);
					MyModMetadataLoader.Save(path, modMetadataFile);
				}
				catch
				{
					this.OnUpdated?.Invoke(this, BlueprintRequestResult.Failed);
					return;
				}
			}
			this.OnUpdated?.Invoke(this, BlueprintRequestResult.OK);
		}

		/// <summary>
		/// Copies bp.sbc, then thumb.png. If the thumbnail copy fails, bp.sbc has already been
		/// replaced when false is returned, and the loaded data is not refreshed.
		/// </summary>
		internal bool OverwriteLocalFiles(MyBlueprintDetailController newBlueprint)
		{
			try
			{
				File.Copy(Path.Combine(newBlueprint.Folder, "bp.sbc"), Path.Combine(Folder, "bp.sbc"), overwrite: true);
				File.Copy(Path.Combine(newBlueprint.Folder, "thumb.png"), Path.Combine(Folder, "thumb.png"), overwrite: true);
			}
			catch
			{
				return false;
			}
			return true;
		}

		private void OnBlueprintDownloaded(MyGameServiceCallResult result, ulong publishedId)
		{
			// The handler is detached whatever the result, and the title, thumbnail and
			// description are refreshed. OnUpdated reports OK even after a failed download.
			if (result == MyGameServiceCallResult.OK)
			{
				m_isDownloaded = true;
			}
			m_workshopItem.ItemDownloaded -= OnBlueprintDownloaded;
			Title = MyTexts.GetString(MyMedievalTexts.BlueprintControl_UnknownBlueprint);
			if (!string.IsNullOrWhiteSpace(m_workshopItem.Title))
			{
				Title = m_workshopItem.Title;
			}
			Thumbnail = "Textures/GUI/Book/QuestBook_Quest_Thumbnail.png";
			if (!string.IsNullOrWhiteSpace(m_workshopItem.Thumbnail))
			{
				Thumbnail = m_workshopItem.Thumbnail;
			}
			Description = m_workshopItem.Description;
			this.OnUpdated?.Invoke(this, BlueprintRequestResult.OK);
		}
	}
}
