/*
 * Upgrades saved Medieval worlds to the current format while they load, rewriting checkpoint,
 * sector and player-storage object builders before any entities are created.
 * FixSessionObjectBuilders reads the save's game version and runs each version-gated fix whose
 * threshold the save is below, in ascending order, so a very old save goes through every step in
 * turn. Several steps depend on this order: identities and player data are read before they are
 * cleared, and ropes are handed off before they are stripped from the sector. A separate handler,
 * subscribed in the constructor, fixes each player storage after it loads by removing stale
 * components, upgrading inventories and rebuilding research.
 */
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Components.Quests;
using Medieval.ObjectBuilders.Definitions.Equipment;
using Medieval.ObjectBuilders.Definitions.Items;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components;
using VRage.ObjectBuilders.Components.Character;
using VRage.ObjectBuilders.Components.Entity;
using VRage.ObjectBuilders.Components.Entity.Stats;
using VRage.ObjectBuilders.Inventory;
using VRage.Session;
using VRage.Systems.CoordinateSystem;
using VRage.Voxels;
using VRageMath;

namespace Medieval.World
{
    public partial class MyMedievalSessionCompatHelper : MySessionCompatHelper
    {
        public static readonly Version MechanicalBlocksAndPlayerSaving = new Version(0, 6, 1, 0);
        private static readonly Version m_corpsesVersion = new Version(0, 6, 2, 0);
        private static readonly Version m_newStatSystem = new Version(0, 6, 5, 42);
        private static readonly Version m_gridRefactorAndWorldChunking = new Version(0, 7, 0, 0);
        private static readonly Version m_zeroPointSevenPointOne = new Version(0, 7, 1, 0);


        private readonly Queue<MyObjectBuilder_InventoryAggregate> m_tmpQueue = new Queue<MyObjectBuilder_InventoryAggregate>();
        private readonly Dictionary<MyMultiblockDefIdCompat, MyDefinitionId> m_multiBlockReplacement = new Dictionary<MyMultiblockDefIdCompat, MyDefinitionId>();

        public MyMedievalSessionCompatHelper()
        {
            // update 0_6_0
            InitBlockReplacements();
            InitItemReplacements();

            // The handler is attached to a static event, so it runs for every player storage
            // loaded while this helper is subscribed, and not only during
            // FixSessionObjectBuilders.
            MyPlayerStorageComponent.OnAfterDataLoaded += MyPlayerStorageComponent_OnAfterDataLoaded;
        }

        #region Engine Compat
        public override void FixSessionComponentObjectBuilders(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
        {
            base.FixSessionComponentObjectBuilders(checkpoint, sector);

            // The save's own version string is preferred; if it cannot be parsed, the running
            // build's version is used instead.
            Version version = MyFinalBuildConstants.GAME_VERSION;
            try
            {
                version = new Version(checkpoint.GameVersion);
            }
            catch
            {
                version = MySandboxGame.BuildVersion;
            }
        }

        /// <summary>
        /// Runs once per loaded player storage. It only acts when the storage has an entity whose
        /// container holds a component list; otherwise the storage is left untouched.
        /// </summary>
        private void MyPlayerStorageComponent_OnAfterDataLoaded(MyObjectBuilder_PlayerStorage playerStorage)
        {
            if (playerStorage.Entity != null && playerStorage.Entity.ComponentContainer != null && playerStorage.Entity.ComponentContainer.Components != null)
            {
                // Spawn and corpse components are removed from player characters, the same removal
                // FixCharacterCorpses applies to sector entities.
                playerStorage.Entity.ComponentContainer.Components.RemoveAll(x => x is MyObjectBuilder_InventorySpawnComponent || x is MyObjectBuilder_CorpseComponent);

                // FindAll returns a separate list, so the inventories are collected before they
                // are processed.
                List<MyObjectBuilder_EntityComponent> collection = playerStorage.Entity.ComponentContainer.Components.FindAll(x => x is MyObjectBuilder_Inventory);
                foreach (var item in collection)
                {
                    FixInventory_0_6_0((MyObjectBuilder_Inventory)item);
                }

                FixResearch_0_6_4(playerStorage);
            }
        }

        /// <summary>
        /// Rebuilds the research list stored on the player's character. It merges in whatever the
        /// session research component holds for this identity, then adds research unlocked by
        /// completed quests and by the tutorial.
        /// </summary>
        private void FixResearch_0_6_4(MyObjectBuilder_PlayerStorage playerStorage)
        {
            VRage.ObjectBuilders.Components.Character.MyObjectBuilder_ResearchComponent research = playerStorage.Entity.ComponentContainer.Components.Find(x => x is VRage.ObjectBuilders.Components.Character.MyObjectBuilder_ResearchComponent) as VRage.ObjectBuilders.Components.Character.MyObjectBuilder_ResearchComponent;
            // A missing research component is created and attached, so after this method the
            // container always holds one with a non-null list.
            if (research == null)
            {
                research = new VRage.ObjectBuilders.Components.Character.MyObjectBuilder_ResearchComponent();
                playerStorage.Entity.ComponentContainer.Components.Add(research);
            }

            if (research.Research == null)
            {
                research.Research = new List<SerializableDefinitionId>();
            }

            MySessionComponentResearch sessionResearch = Sandbox.Game.World.MySession.Static.Components.Get<MySessionComponentResearch>();
            MySessionComponentResearch.ResearchData data = sessionResearch.GetResearch(playerStorage.IdentityId);

            // Both learned research and overrides are copied in, with no duplicate check. The
            // session-side record is then reset, so these entries move from the session onto the
            // character.
            if (data != null)
            {
                foreach (MyDefinitionId id in data.Research)
                {
                    research.Research.Add(id);
                }

                foreach (var id in data.Overrides)
                {
                    research.Research.Add(id);
                }

                sessionResearch.ResetResearch(playerStorage.IdentityId, true);
            }

            // Quest-derived entries below are added only when absent, so running this merge again
            // adds nothing for them.
            MyObjectBuilder_QuestEntityComponent questEntity = playerStorage.Entity.ComponentContainer.Components.Find(x => x is MyObjectBuilder_QuestEntityComponent) as MyObjectBuilder_QuestEntityComponent;

            // A storage without a quest entity component has no quest or tutorial research to add.
            if (questEntity == null)
                return;

            if (questEntity.CompletedQuests != null)
            {
                foreach (var quest in questEntity.CompletedQuests)
                {
                    // Passing false makes a missing quest definition come back as null, so quests
                    // no longer defined are skipped rather than failing the load.
                    Medieval.Definitions.Quests.MyQuestDefinition q = MyDefinitionManager.Get<Medieval.Definitions.Quests.MyQuestDefinition>(quest.QuestSubtypeId, false);

                    if (q != null)
                    {
                        // Only the unlock-research success actions matter here. Each one adds its
                        // research id plus every entry of that research definition. For example, a
                        // quest unlocking research R with entries A and B adds R, A and B.
                        foreach (var action in q.SuccessActions)
                        {
                            Medieval.Definitions.Quests.Actions.MyQuestActionUnlockResearchDefinition unlock;
                            if ((unlock = action as Medieval.Definitions.Quests.Actions.MyQuestActionUnlockResearchDefinition) != null)
                            {
                                SerializableDefinitionId id = unlock.ResearchDefinitionId.Value;

                                if (!research.Research.Contains(id))
                                {
                                    research.Research.Add(id);
                                }
                                Sandbox.Definitions.MyResearchDefinition r = MyDefinitionManager.Get<Sandbox.Definitions.MyResearchDefinition>(unlock.ResearchDefinitionId.Value);

                                if (r != null)
                                {
                                    foreach (MyDefinitionId e in r.Entries)
                                    {
                                        if (!research.Research.Contains(e))
                                        {
                                            research.Research.Add(e);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A player who has passed the initial quest check gets the "Tutorial" research and all
            // its entries, by the same rule used for quests.
            if (questEntity.IsInitialQuestChecked)
            {
                SerializableDefinitionId id = new SerializableDefinitionId(MyObjectBuilderType.Parse("ResearchDefinition"), "Tutorial");

                if (!research.Research.Contains(id))
                {
                    research.Research.Add(id);
                }

                Sandbox.Definitions.MyResearchDefinition r = MyDefinitionManager.Get<Sandbox.Definitions.MyResearchDefinition>(id);

                if (r != null)
                {
                    foreach (MyDefinitionId e in r.Entries)
                    {
                        if (!research.Research.Contains(e))
                        {
                            research.Research.Add(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for sector-level upgrades. The base fixes run first; a null sector or
        /// checkpoint stops everything after them.
        /// </summary>
        public override void FixSessionObjectBuilders(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector, VRage.Session.MySession session)
        {
            base.FixSessionObjectBuilders(checkpoint, sector, session);

            if (sector == null || checkpoint == null)
                return;

            if (checkpoint.Settings != null)
            {
                MyObjectBuilder_MedievalSessionSettings medievalSettings = (MyObjectBuilder_MedievalSessionSettings)checkpoint.Settings;
            }

            Version version = MyFinalBuildConstants.GAME_VERSION;
            try
            {
                version = new Version(checkpoint.GameVersion);
            }
            catch
            {
                version = MySandboxGame.BuildVersion;
            }

            if (version < MechanicalBlocksAndPlayerSaving)
            { FixTo_0_6_1_0(checkpoint, sector); }

            if (version < m_corpsesVersion)
            { FixTo_0_6_2_0(checkpoint, sector); }

            if (version < m_newStatSystem)
            { Fix_Incorrect_Grid_LCS(sector); }

            // The order inside this block matters. Rope drums and ropes are handled before
            // FixTo_0_7_0_0 deletes rope entities from the sector, so the rope data is captured
            // first.
            if (version < m_gridRefactorAndWorldChunking)
            {
                FixRopeDrums(sector.SectorObjects);
                FixRopes(sector, session);
                FixTo_0_7_0_0(checkpoint, sector);
            }

            if (version < m_zeroPointSevenPointOne)
            {
                FixPlanetPositions_0_7_0(sector, version);
            }
        }

        /// <summary>
        /// Collects every rope entity in the sector and hands the list to the session's rope
        /// component through RopesForCompat. The component is updated only when the save has at
        /// least one rope and the component exists. Because the scan runs backward, the list is in
        /// reverse sector order.
        /// </summary>
        private void FixRopes(MyObjectBuilder_Sector sector, VRage.Session.MySession session)
        {
            List<MyObjectBuilder_Rope> ropes = null;
            for (int i = sector.SectorObjects.Count - 1; i >= 0; i--)
            {
                MyObjectBuilder_EntityBase eob = sector.SectorObjects[i];
                MyObjectBuilder_Rope rope;
                if ((rope = eob as MyObjectBuilder_Rope) != null)
                {
                    ropes = ropes ?? new List<MyObjectBuilder_Rope>();
                    ropes.Add(rope);
                }
            }

            Medieval.GameSystems.MyRopeComponent rc = session.Components.Get<Medieval.GameSystems.MyRopeComponent>();

            if (ropes != null && rc != null)
            {
                rc.RopesForCompat = ropes;
            }
        }

        /// <summary>
        /// Replaces each lockable rope component on any entity with a rope drum component of the
        /// type that entity's container definition lists. Min and max lengths carry over, and a
        /// lockable drum is locked when the old rope was not unlocked.
        /// </summary>
        private void FixRopeDrums(IEnumerable<MyObjectBuilder_EntityBase> entities)
        {
            foreach (var container in IterateAllContainers(entities))
            {
                MyObjectBuilder_ComponentContainer cont = container.Item1;

                // The loop runs backward because entries can be removed. With RemoveAtFast,
                // whatever ends up in slot i has already been visited.
                for (int i = cont.Components.Count - 1; i >= 0; i--)
                {
                    Medieval.ObjectBuilders.Components.Mechanical.MyObjectBuilder_LockableRopeComponent rope;
                    if ((rope = cont.Components[i] as Medieval.ObjectBuilders.Components.Mechanical.MyObjectBuilder_LockableRopeComponent) != null)
                    {
                        MyObjectBuilder_EntityComponent regenerated = null;
                        // Any failure while building the drum, including a missing definition or a
                        // definition with no drum component, leaves regenerated null. The old rope
                        // component is then removed rather than kept.
                        try
                        {
                            MyContainerDefinition def;
                            if (MyDefinitionManager.TryGet(container.Item2, out def))
                            {
                                MyContainerDefinition.Component drumType = def.Components.FirstOrDefault(x => typeof(Medieval.ObjectBuilders.Components.MyObjectBuilder_RopeDrumComponent).IsAssignableFrom(x.Type));
                                if (drumType != null)
                                {
                                    Medieval.ObjectBuilders.Components.MyObjectBuilder_RopeDrumComponent drum = (Medieval.ObjectBuilders.Components.MyObjectBuilder_RopeDrumComponent)Activator.CreateInstance(drumType.Type);
                                    drum.MinWindLength = rope.MinRopeLength;
                                    drum.MaxUnwindLength = rope.MaxRopeLength;

                                    Medieval.ObjectBuilders.Components.MyObjectBuilder_LockableRopeDrumComponent lockableDrum = drum as Medieval.ObjectBuilders.Components.MyObjectBuilder_LockableRopeDrumComponent;
                                    if (lockableDrum != null)
                                    {
                                        lockableDrum.Locked = !rope.IsUnlocked;
                                    }

                                    regenerated = drum;
                                }
                            }
                        }
                        catch { }

                        if (regenerated == null)
                        {
                            cont.Components.RemoveAtFast(i);
                        }
                        else
                        {
                            cont.Components[i] = regenerated;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The 0.7.0 sector rewrite removes fractured pieces and rope entities and replaces each
        /// cube grid with its converted form. After that, every inventory in the sector is
        /// upgraded.
        /// </summary>
        private void FixTo_0_7_0_0(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
        {
            // A backward index loop keeps the indices of unvisited entries stable while entries
            // are removed or replaced.
            for (int i = sector.SectorObjects.Count - 1; i >= 0; i--)
            {
                MyObjectBuilder_EntityBase eob = sector.SectorObjects[i];

                MyObjectBuilder_FracturedPiece fPiece;
                MyObjectBuilder_CubeGrid grid;
                MyObjectBuilder_Rope rope;
                if ((fPiece = eob as MyObjectBuilder_FracturedPiece) != null)
                {
                    sector.SectorObjects.Remove(fPiece);
                }
                else if ((grid = eob as MyObjectBuilder_CubeGrid) != null)
                {
                    sector.SectorObjects[i] = ConvertGrid_0_7(grid);
                }
                else if ((rope = eob as MyObjectBuilder_Rope) != null)
                {
                    sector.SectorObjects.Remove(rope);
                }
            }

            foreach (MyObjectBuilder_Inventory inv in IterateAllInventories(sector))
            {
                FixInventory_0_7_0(inv);
            }
        }

        /// <summary>
        /// Shifts each planet that has a stored transform by half of its first octree size plus 0.5
        /// on each axis. For example, if the octree size were 1024 per axis, the planet would move
        /// by 512.5 on X, Y and Z.
        /// </summary>
        private void FixPlanetPositions_0_7_0(MyObjectBuilder_Sector sector, Version version)
        {
            foreach (MyObjectBuilder_EntityBase eob in sector.SectorObjects)
            {
                MyObjectBuilder_Planet planetegg;
                if ((planetegg = eob as MyObjectBuilder_Planet) != null && planetegg.PositionAndOrientation.HasValue)
                {
                    MyPositionAndOrientation transform = planetegg.PositionAndOrientation.Value;

                    if (version >= m_gridRefactorAndWorldChunking)
                    {
                        if (transform.Position.Length() < 1)
                        {
                            continue;
                        }
                    }

                    Vector3I firstOctree = MyVoxelCoordSystems.FindBestOctreeSize(planetegg.MaximumHillRadius * 2) >> 1;

                    transform.Position += ((Vector3D)firstOctree + 0.5f);

                    // MyPositionAndOrientation is copied out of the nullable and changed as a
                    // copy, so it has to be written back for the change to stick.
                    planetegg.PositionAndOrientation = transform;
                }
            }
        }

        /// <summary>
        /// Each item is passed by ref and may come back as a new object, so it is stored back into
        /// its slot.
        /// </summary>
        private void FixInventory_0_7_0(MyObjectBuilder_Inventory inventory)
        {
            MySerializableList<MyObjectBuilder_InventoryItem> items = inventory.Items;

            for (int i = items.Count - 1; i >= 0; i--)
            {
                MyObjectBuilder_InventoryItem item = items[i];
                FixInventoryItem_0_7_0(ref item);
                items[i] = item;
            }
        }

        /// <summary>
        /// Block items are first retyped. A block listed in the block replacement table, keyed by
        /// the CubeBlock type and its subtype, is then rebuilt as its replacement. Otherwise the
        /// item's own id is looked up in the item replacement table. Any replacement keeps the
        /// original amount.
        /// </summary>
        private void FixInventoryItem_0_7_0(ref MyObjectBuilder_InventoryItem item)
        {
            MyObjectBuilder_BlockItem block = item as MyObjectBuilder_BlockItem;
            if (block != null)
            {
                block.ObjectBuilderType = "MyObjectBuilder_Block";
            }

            MyDefinitionId id = item.GetId();
            MyDefinitionId replace;
            if (block != null && m_blockReplacement.TryGetValue(new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), block.SubtypeId), out replace))
            {
                item = VRage.Game.Entity.MyInventoryItem.Create(replace, item.Amount).Serialize();
            }
            else if (m_itemReplacement.TryGetValue(id, out replace))
            {
                item = VRage.Game.Entity.MyInventoryItem.Create(replace, item.Amount).Serialize();
            }
        }

        private void FixTo_0_6_2_0(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
        {
            FixCharacterCorpses(checkpoint, sector);
        }

        /// <summary>
        /// Only grids that are not small are checked. When a grid's world transform aligns with
        /// some local coordinate system for its cube size, the stored coordinate system id is
        /// overwritten if it differs. Grids that align with none keep their current id.
        /// </summary>
        private void Fix_Incorrect_Grid_LCS(MyObjectBuilder_Sector sector)
        {
            for (int i = sector.SectorObjects.Count - 1; i >= 0; i--)
            {
                MyObjectBuilder_CubeGrid grid = sector.SectorObjects[i] as MyObjectBuilder_CubeGrid;

                if (grid != null && grid.GridSizeEnum != VRage.Game.MyCubeSize.Small)
                {
                    MyCoordinateSystem lcs = MyCoordinateSystem.Static;
                    MatrixD matrix = MatrixD.CreateWorld(grid.PositionAndOrientation.Value.Position, grid.PositionAndOrientation.Value.Forward, grid.PositionAndOrientation.Value.Up);
                    float cubeSize = Sandbox.Definitions.MyCubeGridDefinitions.GetCubeSize(grid.GridSizeEnum);

                    long correctLCS;

                    if (lcs.IsTransformAlignedToAnyLCS(ref matrix, cubeSize, out correctLCS))
                    {
                        if (correctLCS != grid.LocalCoordSys)
                        {
                            grid.LocalCoordSys = correctLCS;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only entities that carry a stat component lose their inventory-spawn and corpse
        /// components. Entities without stats keep them.
        /// </summary>
        private void FixCharacterCorpses(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
        {
            for (int i = sector.SectorObjects.Count - 1; i >= 0; i--)
            {
                MyObjectBuilder_EntityBase eob = sector.SectorObjects[i];

                if (eob != null && eob.ComponentContainer != null && eob.ComponentContainer.Components != null)
                {
                    if (eob.ComponentContainer.Components.Any(x => x is MyObjectBuilder_EntityStatComponent))
                    {
                        eob.ComponentContainer.Components.RemoveAll(x => x is MyObjectBuilder_InventorySpawnComponent || x is MyObjectBuilder_CorpseComponent);
                    }
                }
            }
        }

        /// <summary>
        /// The order here is required. FixIdentityCollection and FixBotIdentities read the
        /// checkpoint's identities and player data, which FixCharacters later sets to null.
        /// </summary>
        private void FixTo_0_6_1_0(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
        {

            FixIdentityCollection(checkpoint);
            FixBotIdentities(checkpoint, sector);
            FixCharacters(checkpoint, sector);

            FixBlocks_0_6_0(checkpoint, sector);
            FixBlockColorMask(checkpoint, sector);
            FixItems_0_6_0(checkpoint, sector);

            FixFracturePieces_0_6_0(checkpoint, sector);
        }

        /// <summary>
        /// Moves characters out of the sector and into per-player storage. Storage is created only
        /// for player entries whose serial id is 0, keyed by identity id; Dictionary.Add throws if
        /// two such entries share an identity.
        /// </summary>
        private void FixCharacters(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
        {
            MyPlayerStorageComponent storage = Sandbox.Game.World.MySession.Static.Components.Get<MyPlayerStorageComponent>();
            // Without the storage component nothing is changed, and player data and identities
            // stay on the checkpoint.
            if (storage == null)
                return;

            Dictionary<long, MyObjectBuilder_PlayerStorage> players = new Dictionary<long, MyObjectBuilder_PlayerStorage>();
            foreach (var item in checkpoint.GetPlayerData())
            {
                if (item.Id.SerialId == 0)
                {
                    MyObjectBuilder_PlayerStorage storge = new MyObjectBuilder_PlayerStorage();
                    storge.IdentityId = item.IdentityId;
                    storge.PlayerId = item.Id.ClientId;
                    players.Add(item.IdentityId, storge);
                }
            }

            checkpoint.PlayerData = null;

            // Every character entity is removed from the sector, whether or not it matches a
            // player. It is attached to a storage only when an identity links it by a non-zero
            // character entity id and that identity has a storage.
            for (int i = sector.SectorObjects.Count - 1; i >= 0; i--)
            {
                MyObjectBuilder_Character character = sector.SectorObjects[i] as MyObjectBuilder_Character;
                if (character != null)
                {
                    sector.SectorObjects.Remove(sector.SectorObjects[i]);
                    foreach (var identity in checkpoint.Identities)
                    {
                        MyObjectBuilder_PlayerStorage playerStorage;
                        if (identity.CharacterEntityId != 0 && identity.CharacterEntityId == character.EntityId && players.TryGetValue(identity.IdentityId, out playerStorage))
                        {
                            MyObjectBuilder_EntityBase obCharacter = ConvertCharacterToNewOb(character);
                            playerStorage.Entity = obCharacter;
                        }
                    }
                }
            }

            checkpoint.Identities = null;

            // Every collected storage is registered, including those for players whose character
            // was not found, which keep a null entity.
            foreach (var item in players.Values)
            {
                storage.SetPlayerDataCompat(item);
            }
        }

        /// <summary>
        /// Builds a generic entity object builder from a character, carrying over its components,
        /// name, flags and transform. The definition id uses the generic entity type with the
        /// character's subtype.
        /// </summary>
        private MyObjectBuilder_EntityBase ConvertCharacterToNewOb(MyObjectBuilder_Character character)
        {
            MyObjectBuilder_EntityBase entityBase = new MyObjectBuilder_EntityBase();

            entityBase.ComponentContainer = character.ComponentContainer;
            entityBase.SubtypeName = character.SubtypeName;
            entityBase.EntityDefinitionId = new SerializableDefinitionId(typeof(MyObjectBuilder_EntityBase), character.SubtypeName);
            entityBase.EntityId = character.EntityId;
            entityBase.Name = character.Name;
            entityBase.PersistentFlags = character.PersistentFlags;
            entityBase.PositionAndOrientation = character.PositionAndOrientation;

            return entityBase;
        }

        /// <summary>
        /// Appends one descriptor per legacy identity, carrying its identity id, character entity
        /// id and display name, and creates the collection first when the checkpoint has none.
        /// </summary>
        private void FixIdentityCollection(MyObjectBuilder_Checkpoint checkpoint)
        {
            if (checkpoint.Identities == null)
                return;

            if (checkpoint.IdentityCollection == null)
            {
                checkpoint.IdentityCollection = new MyObjectBuilder_IdentityCollection();
                checkpoint.IdentityCollection.Identities = new List<MyObjectBuilder_IdentityCollection.IdentityDescriptor>();
            }

            foreach (MyObjectBuilder_Identity legacy in checkpoint.Identities)
            {
                MyObjectBuilder_IdentityCollection.IdentityDescriptor descriptor;
                descriptor.IdentityId = legacy.IdentityId;
                descriptor.EntityId = legacy.CharacterEntityId;
                descriptor.DisplayName = legacy.DisplayName;

                checkpoint.IdentityCollection.Identities.Add(descriptor);
            }
        }

        /// <summary>
        /// Sets each bot brain's identity to that of the player whose serial id equals the brain's
        /// player handle. The first matching player wins; brains with no match keep their identity.
        /// </summary>
        private void FixBotIdentities(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
        {
            List<MyObjectBuilder_Player> players = checkpoint.GetPlayerData();
            if (players == null)
                return;

            foreach (MyObjectBuilder_AIComponent aiComponent in sector.SessionComponents.Where(x => x is MyObjectBuilder_AIComponent))
            {
                for (int i = 0; i < aiComponent.BotBrains.Count; i++)
                {
                    MyObjectBuilder_AIComponent.BotData brain = aiComponent.BotBrains[i];
                    int playerHandle = brain.PlayerHandle;

                    foreach (MyObjectBuilder_Player player in players)
                    {
                        if (player != null && player.Id.SerialId == playerHandle)
                        {
                            // The brain is copied, changed and stored back into the list, so the
                            // new identity reaches the list even when BotData is a value type.
                            MyObjectBuilder_AIComponent.BotData remade = brain;
                            remade.IdentityId = player.IdentityId;

                            aiComponent.BotBrains[i] = remade;
                            break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
