/*
 * Keeps three in-memory lists of blueprint folders (official, local user, workshop) for a game
 * session, where a folder counts as a blueprint only if it holds bp.sbc directly inside. On load
 * it scans the official and local folders, subscribes to the clipboard's blueprint-created event
 * and, outside dedicated servers, watches the local folder so writes there trigger a delayed
 * rescan. A copied scene is turned into a blueprint by choosing a free folder name, taking a
 * thumbnail screenshot, serializing it through SaveBlueprintToFile, then adding it to the local
 * list and raising OnBlueprintCreated. Unload detaches the handlers and drops every subscriber of
 * the static event.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using Medieval.GUI.Ingame.Blueprints;
using Medieval.ObjectBuilders.GameSystems.Building;
using Sandbox;
using Sandbox.Engine.Networking;
using Sandbox.Game.GUI;
using Sandbox.Game.SessionComponents.Clipboard;
using VRage;
using VRage.Components;
using VRage.Engine;
using VRage.FileSystem;
using VRage.Game;
using VRage.GameServices;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.ObjectBuilders.Scene;
using VRage.ObjectBuilders.Definitions;
using VRage.Session;
using VRageMath;
using VRageRender;

#endregion

namespace Medieval.GameSystems.Building
{
    /// <summary>
    /// The clipboard dependency matters because OnLoad subscribes to MyClipboardComponent's static
    /// OnBlueprintCreated event.
    /// </summary>
    [MySessionComponent(typeof(MyObjectBuilder_BlueprintManager), AlwaysOn = true)]
    [MyDependency(typeof(MyClipboardComponent))]
    public class MyBlueprintManager : MySessionComponent
    {
        /// <summary>
        /// Both save paths write new blueprint folders here, and the file watcher and
        /// RefreshLocalBlueprints read from here.
        /// </summary>
        public static readonly string LocalBlueprintFolder = Path.Combine(MyFileSystem.UserDataPath, "Blueprints", "local");
        /// <summary>
        /// Only scanned once, in OnLoad; nothing in this class writes to it.
        /// </summary>
        public static readonly string OfficialBlueprintFolder = Path.Combine(MyFileSystem.ContentPath, "Blueprints");
        /// <summary>
        /// GetBlueprints uses the presence of this file to decide whether a subfolder is a
        /// blueprint.
        /// </summary>
        public const string BlueprintFileName = "bp.sbc";
        public const string BlueprintThumbnail = "thumb.png";
        public const string BlueprintModInfo = "modinfo.sbmi";

        public delegate void BlueprintCreatedDelegate(MyBlueprintDetailController blueprint);

        /// <summary>
        /// Raised only after HandleBlueprintCreation has saved successfully, and cleared to null in
        /// OnUnload.
        /// </summary>
        public static event BlueprintCreatedDelegate OnBlueprintCreated = null;


        /// <summary>
        /// Official entries are appended once per load, local entries are rebuilt by
        /// RefreshLocalBlueprints, and workshop entries are only ever appended through
        /// AddWorkshopBlueprint.
        /// </summary>
        private List<MyBlueprintDetailController> m_cachedOfficialBlueprints = new List<MyBlueprintDetailController>();
        private List<MyBlueprintDetailController> m_cachedLocalBlueprints = new List<MyBlueprintDetailController>();
        private List<MyBlueprintDetailController> m_cachedWorkshopBlueprints = new List<MyBlueprintDetailController>();

        /// <summary>
        /// Stays null on dedicated servers or when the local folder did not exist at load time.
        /// </summary>
        private FileSystemWatcher m_localBlueprintFolderWatcher = null;

        public static MyBlueprintManager Static
        {
            get
            {
                // Yields null when there is no session or the component is not registered in it.
                return MySession.Static?.Components?.Get<MyBlueprintManager>();
            }
        }

        /// <summary>
        /// These properties hand out the live lists, so callers see later clears and additions.
        /// </summary>
        public IReadOnlyList<MyBlueprintDetailController> OfficialBlueprints
        {
            get { return m_cachedOfficialBlueprints; }
        }

        public IReadOnlyList<MyBlueprintDetailController> LocalBlueprints
        {
            get { return m_cachedLocalBlueprints; }
        }

        public IReadOnlyList<MyBlueprintDetailController> WorkshopBlueprints
        {
            get { return m_cachedWorkshopBlueprints; }
        }

        protected override void OnLoad()
        {
            base.OnLoad();

            GetBlueprints(OfficialBlueprintFolder, m_cachedOfficialBlueprints);

            RefreshLocalBlueprints();

            MyClipboardComponent.OnBlueprintCreated += HandleBlueprintCreation;

            // A local folder created after load is not watched until the next load.
            if(!MySession.Static.IsDedicated && Directory.Exists(LocalBlueprintFolder))
            {
                m_localBlueprintFolderWatcher = new FileSystemWatcher();
                m_localBlueprintFolderWatcher.Path = LocalBlueprintFolder;

                // Only Changed is subscribed, so the rescan is driven by write-time and size
                // changes reported for the watched folder.
                m_localBlueprintFolderWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size;

                m_localBlueprintFolderWatcher.Changed += OnLocalFolderChanged;

                m_localBlueprintFolderWatcher.EnableRaisingEvents = true;
            }
        }

        

        protected override void OnUnload()
        {
            MyClipboardComponent.OnBlueprintCreated -= HandleBlueprintCreation;
            // Assigning null removes every handler at once, so subscribers from this session do
            // not carry into the next.
            OnBlueprintCreated = null;
            if(m_localBlueprintFolderWatcher != null)
            {
                m_localBlueprintFolderWatcher.Changed -= OnLocalFolderChanged;
                m_localBlueprintFolderWatcher = null;
            }
            base.OnUnload();
        }

        /// <summary>
        /// For each subfolder whose metadata.mod records the same workshop id that MyWorkshop
        /// reports for that folder, modinfo.sbmi is deleted; afterwards the local list is cleared
        /// and rebuilt from disk.
        /// </summary>
        public void RefreshLocalBlueprints()
        {
            if(Directory.Exists(LocalBlueprintFolder))
            {
                var candidateFolders = Directory.GetDirectories(LocalBlueprintFolder);

                foreach(var folderPath in candidateFolders)
                {
                    string metadataPath = Path.Combine(folderPath, "metadata.mod");

                    ulong? blueprintWorkshopId = MyWorkshop.GetWorkshopIdFromLocalMod(folderPath);

                    var metadata = (MyModMetadata)MyModMetadataLoader.Load(metadataPath, true);
                    if(metadata != null)
                    {
                        // The right side is a nullable ulong, so when MyWorkshop returns no id the
                        // lifted comparison is false and nothing is deleted.
                        if(metadata.WorkshopId.HasValue && metadata.WorkshopId.Value == blueprintWorkshopId)
                        {
                            try
                            {
                                string deleteFile = Path.Combine(folderPath, BlueprintModInfo);
                                if(File.Exists(deleteFile))
                                {
                                    File.Delete(deleteFile);
                                }
                            }
                            catch
                            {
                                // Who cares if it doesn't delete
                            }
                        }
                    }

                }
            }

            // Clearing first keeps the list a mirror of disk; callers holding old controller
            // objects will no longer find them in the list.
            m_cachedLocalBlueprints.Clear();

            GetBlueprints(LocalBlueprintFolder, m_cachedLocalBlueprints);
        }

        /// <summary>
        /// Appends to blueprintList without clearing it; a missing directory adds nothing, and only
        /// immediate subfolders are examined.
        /// </summary>
        private void GetBlueprints(string directory, List<MyBlueprintDetailController> blueprintList)
        {
            if(!Directory.Exists(directory))
            {
                return;
            }

            var candidateFolders = Directory.GetDirectories(directory);
            foreach(var folder in candidateFolders)
            {
                if(Directory.GetFiles(folder, BlueprintFileName, SearchOption.TopDirectoryOnly).Length > 0)
                {
                    MyBlueprintDetailController blueprint = new MyBlueprintDetailController(folder);
                    blueprintList.Add(blueprint);
                }
            }
        }

        /// <summary>
        /// Folder may name a file rather than a directory; in that case its parent directory is
        /// removed. Returns true only if the folder no longer exists afterwards.
        /// </summary>
        public bool DeleteLocalBlueprint(MyBlueprintDetailController blueprint)
        {
            try
            {
                string bpFolder = blueprint.Folder;
                // For example a Folder of local/Tower/bp.sbc resolves to local/Tower, which is
                // then deleted recursively.
                if(File.Exists(bpFolder))
                {
                    bpFolder = Path.GetDirectoryName(blueprint.Folder);
                }
                if(Directory.Exists(bpFolder))
                {
                    Directory.Delete(bpFolder, true);
                }

                // Success is judged by the folder being gone afterwards, and only then are the
                // entries of that folder dropped from the cache.
                bool success = !Directory.Exists(bpFolder);
                if(success)
                {
                    // Matching is by the Folder string, so every cached entry for that path is
                    // dropped, not just this instance.
                    m_cachedLocalBlueprints.RemoveAll(x => x.Folder == blueprint.Folder);
                }
                return success;
            }
            catch
            {
                // After an exception the folder may be partly deleted, so the whole local list is
                // rebuilt from disk.
                RefreshLocalBlueprints();
                return false;
            }
        }

        public static void TakeScreenshot(string blueprintFolder)
        {
            string thumbPath = Path.Combine(blueprintFolder, BlueprintThumbnail);
            // The thumbnail is written as thumb.png inside the blueprint folder, after which the
            // renderer is asked to unload any texture held for that path.
            MyRenderProxy.TakeScreenshot(new Vector2(0.5f, 0.5f), thumbPath, debug: false, ignoreSprites: true, showNotification: false);
            MyRenderProxy.UnloadTexture(thumbPath);
        }

        /// <summary>
        /// Returns the final folder name, also stored as ModId, or an empty string on failure; with
        /// replace set it writes into the folder named exactly by name.
        /// </summary>
        public static string SaveBlueprintToFile(MyObjectBuilder_Blueprint prefab, string name, bool replace = false)
        {
            string folderPath = Path.Combine(MyBlueprintManager.LocalBlueprintFolder, name);
            string filePath = string.Empty;

            int copySuffix = 1;
            string modId = name;
            try
            {
                if(!replace)
                {
                    // Example: if Tower and Tower_1 exist, the loop tries Tower_1, then Tower_2,
                    // ending with copySuffix 3, so name and modId both become Tower_2.
                    while(MyFileSystem.DirectoryExists(folderPath))
                    {
                        folderPath = Path.Combine(MyBlueprintManager.LocalBlueprintFolder, name + "_" + copySuffix);
                        modId = name + "_" + copySuffix;
                        copySuffix++;
                    }

                    if(copySuffix > 1)
                    {
                        name = name + $"_{copySuffix - 1}";
                    }
                }

                filePath = Path.Combine(folderPath, BlueprintFileName);
                
                // On serialization failure the user sees an error box, the folder is removed
                // recursively and an empty string is returned.
                if(!MyObjectBuilderSerializer.SerializeXML(filePath, false, prefab, null))
                {
                    MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.BlueprintManager_SaveErrorMessage),
                        MyTexts.GetString(MyCommonTexts.MessageBoxCaptionError), MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
                    if(Directory.Exists(folderPath))
                    {
                        Directory.Delete(folderPath, true);
                    }
                    return string.Empty;
                }

                // One dependency entry is added per block whose definition comes from a mod
                // package, so the same workshop id can appear many times.
                List<ulong> dependencies = new List<ulong>();
                foreach(var entity in prefab.SubScene.Entities)
                {
                    var grid = entity.ComponentContainer.GetComponent<MyObjectBuilder_GridDataComponent>();
                    if(grid != null)
                    {
                        foreach(var block in grid.Blocks)
                        {
                            VRage.Definitions.Block.MyBlockDefinition blockDef = MyDefinitionManager.Get<VRage.Definitions.Block.MyBlockDefinition>(block.DefinitionId);
                            if(blockDef != null)
                            {
                                MyModContext context = blockDef.Package as MyModContext;
                                if(context != null)
                                {
                                    dependencies.Add(context.WorkshopItem.Id);
                                }
                            }
                        }
                    }
                }

                // This metadata.mod sits next to bp.sbc and is what RefreshLocalBlueprints reads
                // back when comparing workshop ids.
                string modFilePath = Path.Combine(folderPath, "metadata.mod");
                var modFile = new MyModMetadata(MyMedievalGame.ME_VERSION);
                modFile.ModId = modId;
                modFile.Dependencies.AddRange(dependencies);
                MyModMetadataLoader.Save(modFilePath, modFile);

            }
            catch(Exception ex)
            {
                // Any exception is logged with the path and stack, and the caller gets an empty
                // string.
                MySandboxGame.Log.WriteLine($"Failed to write prefab at file {filePath}, message: {ex.Message}, stack:{ex.StackTrace}");
                return string.Empty;
            }

            return modId;
        }

        private void HandleBlueprintCreation(MyObjectBuilder_Scene copiedGrid)
        {
            // The first candidate is the plain localized name; if that folder exists, the
            // formatted variant is tried with 1, 2 and so on until a free folder is found.
            string name = MyTexts.GetString(MyMedievalTexts.BlueprintManager_NewBlueprint);
            
            string bpFolder = Path.Combine(LocalBlueprintFolder, name);

            int copySuffix = 1;
            while(MyFileSystem.DirectoryExists(bpFolder))
            {
                name = string.Format(MyTexts.GetString(MyMedievalTexts.BlueprintManager_NewBlueprint_Formatted), copySuffix);
                bpFolder = Path.Combine(LocalBlueprintFolder, name);
                copySuffix++;
            }

            // The thumbnail is taken before saving so it lands in the same folder as bp.sbc.
            TakeScreenshot(bpFolder);

            // replace is true because a free folder has already been chosen, so
            // SaveBlueprintToFile must not pick another suffix.
            if(!string.IsNullOrWhiteSpace(SaveBlueprintToFile(
                new MyObjectBuilder_Blueprint()
                {
                    Name = name,
                    Author = MyGameService.UserName,
                    SubtypeName = name,
                    SubScene = copiedGrid,
                    Version = MyMedievalGame.ME_VERSION,
                    CreatorId = MyWorkshop.UserId,
                },
                name, true)))
            {
                // bpFolder is used instead of the returned id; with replace set the two name the
                // same folder.
                MyBlueprintDetailController newBp = new MyBlueprintDetailController(bpFolder);
                m_cachedLocalBlueprints.Add(newBp);
                OnBlueprintCreated?.Invoke(newBp);
            }
        }

        private void OnLocalFolderChanged(object sender, FileSystemEventArgs e)
        {
            // Removing any pending refresh before scheduling a new one means a burst of change
            // events leads to a single rescan, 500 after the last event.
            RemoveScheduledUpdate(new MyTimedUpdate(RefreshAfterLocalChange));
            AddScheduledCallback(new MyTimedUpdate(RefreshAfterLocalChange), 500);
        }

        /// <summary>
        /// Target of the scheduled callback; deltaFrames is not used.
        /// </summary>
        [Update(false)]
        void RefreshAfterLocalChange(long deltaFrames)
        {
            RefreshLocalBlueprints();
        }

        /// <summary>
        /// Appends without checking for an entry that is already there.
        /// </summary>
        internal void AddWorkshopBlueprint(MyBlueprintDetailController blueprint)
        {
            m_cachedWorkshopBlueprints.Add(blueprint);
        }
    }
}
