// Stand-in for the engine's VRage.Session: the session (settings, clock, players, components, scene, its planets saved with their components and written voxels and made again on load; on ready the local player without an entity is respawned and the gameplay screen with the HUD put up; on unload the persistence closes before the scene goes, and the world's screens, input contexts and coordinate systems go), an entity switched to unsaved leaves the persistence, a loaded group joining the scene enters it; its components made from [MySessionComponent]/[MySessionComponentDescriptor] in dependency order, and its files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Sandbox.Engine.Networking;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage.Components;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.GameServices;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRageMath;

namespace VRage.Session
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MySessionComponentAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;
        public Type Override;
        public bool AlwaysOn;

        public MySessionComponentAttribute(Type objectBuilderType = null) { ObjectBuilderType = objectBuilderType; }
    }

    public struct SessionComponentId : IEquatable<SessionComponentId>
    {
        public readonly Type Type;

        public SessionComponentId(Type type) { Type = type; }

        public bool Equals(SessionComponentId other) => Type == other.Type;
        public override bool Equals(object obj) => obj is SessionComponentId other && Equals(other);
        public override int GetHashCode() => Type?.GetHashCode() ?? 0;
        public override string ToString() => Type?.Name ?? "(none)";
    }

    public interface IPersistentObject { }

    // Keeps the scene's saved entities and groups: the session tells it what enters and leaves its scene, and has it save with the session.
    public interface IMyPersistenceComponent
    {
        void AddEntity(MyEntity entity);
        void RemoveEntity(MyEntity entity);
        void AddGroup(MyGroup group);
        void RemoveGroup(MyGroup group);
        void Save();
        VRage.Collections.HashSetReader<MyEntity> UnloadingEntities { get; }
    }

    public class MySessionSimulation
    {
        public static readonly MySessionSimulation Static = new MySessionSimulation();

        public float StepSize { get; set; } = 1f / 60f;
    }

    public abstract class MySessionComponent
    {
        internal Type ObjectBuilderType;

        public MySession Session { get; internal set; }
        public MyScene Scene => Session?.Scene;
        public MySessionComponentDefinition Definition { get; private set; }
        public MySessionSimulation Simulation => MySessionSimulation.Static;
        public bool Loaded { get; private set; }
        public MyUpdateScheduler Scheduler => Session?.Scene?.Scheduler ?? MyUpdateScheduler.Static;
        public SessionComponentId Id => new SessionComponentId(GetType());

        protected void AddFixedUpdate(MyFixedUpdate callback, int? priority = null) => Scheduler.AddFixedUpdate(callback, priority);
        protected void RemoveFixedUpdate(MyFixedUpdate callback) => Scheduler.RemoveFixedUpdate(callback);
        protected void AddScheduledUpdate(MyTimedUpdate callback, long intervalMilliseconds) => Scheduler.AddScheduledUpdate(callback, intervalMilliseconds);
        protected void AddScheduledCallback(MyTimedUpdate callback, long delayMilliseconds = 0) => Scheduler.AddScheduledCallback(callback, delayMilliseconds);
        protected void RemoveScheduledUpdate(MyTimedUpdate callback) => Scheduler.RemoveScheduledUpdate(callback);

        protected virtual bool IsSerialized => false;

        protected virtual void LoadDefinition(MySessionComponentDefinition definition) { Definition = definition; }

        protected virtual void Deserialize(MyObjectBuilder_SessionComponent objectBuilder) { }

        protected virtual MyObjectBuilder_SessionComponent Serialize()
            => ObjectBuilderType != null ? (MyObjectBuilder_SessionComponent)MyObjectBuilderSerializer.CreateNewObject(ObjectBuilderType) : null;

        protected virtual void OnLoad() { Loaded = true; }

        protected virtual void OnSessionReady() { }

        protected virtual void OnUnload() { Loaded = false; }

        internal bool Serialized => IsSerialized;
        internal void CallLoadDefinition(MySessionComponentDefinition definition) => LoadDefinition(definition);
        internal void CallDeserialize(MyObjectBuilder_SessionComponent builder) => Deserialize(builder);
        internal MyObjectBuilder_SessionComponent CallSerialize() => Serialize();
        internal void CallOnLoad() => OnLoad();
        internal void CallOnSessionReady() => OnSessionReady();
        internal void CallOnUnload() => OnUnload();
    }

    // The session's scene as a component: components working on the scene depend on it.
    [MySessionComponent(AlwaysOn = true)]
    public class MySceneComponent : MySessionComponent
    {
        public MyScene Scene => Session?.Scene;
    }

    public class MySessionComponentCollection : IEnumerable<MySessionComponent>
    {
        private readonly List<MySessionComponent> m_ordered = new List<MySessionComponent>();
        private readonly Dictionary<Type, MySessionComponent> m_byType = new Dictionary<Type, MySessionComponent>();

        internal void Add(Type key, MySessionComponent component)
        {
            m_byType[key] = component;
            m_byType[component.GetType()] = component;
            if (!m_ordered.Contains(component))
                m_ordered.Add(component);
        }

        public T Get<T>() where T : class
        {
            if (m_byType.TryGetValue(typeof(T), out var component))
                return component as T;
            foreach (var c in m_ordered)
                if (c is T t)
                    return t;
            return null;
        }

        public bool TryGet<T>(out T component) where T : class => (component = Get<T>()) != null;

        public bool Contains<T>() where T : class => Get<T>() != null;

        public int Count => m_ordered.Count;

        internal IReadOnlyList<MySessionComponent> Ordered => m_ordered;

        public IEnumerator<MySessionComponent> GetEnumerator() => m_ordered.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MyLoadingProgressStep
    {
        public enum LoadingSteps
        {
            OBJECT_PROCESSING,
        }

        public int Total { get; private set; }
        public int Current { get; private set; }

        public void Start(int total) { Total = total; Current = 0; }
        public void Update(int current) { Current = current; }
        public void FinishStep() { Current = Total; }
    }

    public class MyLoadingProgress
    {
        private readonly Dictionary<MyLoadingProgressStep.LoadingSteps, MyLoadingProgressStep> m_steps = new Dictionary<MyLoadingProgressStep.LoadingSteps, MyLoadingProgressStep>();

        public MyLoadingProgressStep GetProgressStep(MyLoadingProgressStep.LoadingSteps step)
        {
            if (!m_steps.TryGetValue(step, out var result))
                m_steps[step] = result = new MyLoadingProgressStep();
            return result;
        }
    }

    // The session's files, all paths relative to the session folder.
    public class MySessionPersistence
    {
        public string Root { get; internal set; }

        public event Action<Exception> SaveException;

        public MySessionPersistence(string root) { Root = root; }

        private string Full(string path) => Path.IsPathRooted(path) ? path : Path.Combine(Root, path);

        public bool FileExists(string path) => File.Exists(Full(path));

        public Stream OpenRead(string path) => File.OpenRead(Full(path));

        public Stream OpenCreate(string path)
        {
            var full = Full(path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return File.Create(full);
        }

        public void Delete(string path)
        {
            if (File.Exists(Full(path)))
                File.Delete(Full(path));
        }

        public IEnumerable<string> EnumerateFiles(string path, string pattern)
        {
            var full = Full(path);
            if (!Directory.Exists(full))
                return Enumerable.Empty<string>();
            return Directory.EnumerateFiles(full, pattern).Select(f => f.Substring(Root.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)).ToList();
        }

        public void WriteAsync(string path, IPersistentObject data)
        {
            try
            {
                using (var stream = OpenCreate(path))
                {
                    if (data is MyObjectBuilder_Base builder)
                        MyObjectBuilderSerializer.SerializeXML(stream, builder);
                    else
                        new XmlSerializer(data.GetType()).Serialize(stream, data);
                }
            }
            catch (Exception e)
            {
                SaveException?.Invoke(e);
            }
        }
    }

    public class MySession
    {
        public const string CheckpointFile = "Sandbox.sbc";

        public static MySession Static { get; protected set; }

        public static event Action OnLoading;

        public event Action OnReady;
        public event Action OnBeginUnload;
        public event Action OnUnloaded;

        private readonly HashSet<long> m_adminIdentities = new HashSet<long>();
        private readonly List<MySessionComponent> m_loadedComponents = new List<MySessionComponent>();
        private bool m_unloading;

        public NamedLogger Log { get; } = new NamedLogger("Session");
        public string Name { get; set; }
        public string Description { get; set; }
        public string Password { get; set; }
        public MyObjectBuilder_SessionSettings Settings { get; set; } = new MyObjectBuilder_SessionSettings();
        public List<SerializableModReference> ModReferences { get; } = new List<SerializableModReference>();
        public List<MySessionMod> Mods { get; } = new List<MySessionMod>();
        public MySessionComponentCollection Components { get; } = new MySessionComponentCollection();
        public MyScene Scene { get; private set; }
        public MySessionPersistence Persistence { get; private set; }
        public MyLoadingProgress Loading { get; } = new MyLoadingProgress();
        public MySyncLayer SyncLayer { get; } = new MySyncLayer();
        public string CurrentPath { get; private set; }
        public string DataPath => CurrentPath;
        public bool Ready { get; private set; }
        public bool Saving { get; private set; }

        public TimeSpan ElapsedGameTime { get; set; }
        public TimeSpan ElapsedPlayTime { get; set; }
        public int GameplayFrameCounter { get; private set; }
        public float TotalDamageDealt { get; set; }

        public MyUpdateScheduler GameUpdateScheduler => Scene?.Scheduler ?? MyUpdateScheduler.Static;
        public MyUpdateScheduler SystemUpdateScheduler => MyUpdateScheduler.Static;

        public bool IsServer => Sync.IsServer;
        /// <summary>
        /// This is always false in this stub, unlike the game, where it is true when running as a
        /// dedicated server.
        /// </summary>
        public bool IsDedicated => false;
        public MyOnlineModeEnum OnlineMode => Settings.OnlineMode;
        public int MaxPlayers => Settings.MaxPlayers;
        public bool CreativeMode => Settings.GameMode == MyGameModeEnum.Creative;
        public bool SurvivalMode => Settings.GameMode == MyGameModeEnum.Survival;
        public bool IsCopyPastingEnabled => CreativeMode || Settings.EnableCopyPaste;
        public bool IsAdminMenuEnabled => HasPlayerAdminRights(Sync.MyId);

        public MyPlayer LocalHumanPlayer => MyPlayers.Static?.LocalPlayer;
        public long LocalIdentityId => LocalHumanPlayer?.Identity?.Id ?? 0;
        public MyEntity ControlledEntity => LocalHumanPlayer?.ControlledEntity;
        public MyEntity LocalCharacter => ControlledEntity;
        public MyEntity PlayerEntity => ControlledEntity;
        public long LocalCharacterEntityId => (long)(LocalCharacter?.EntityId ?? 0);
        public Sandbox.Game.Entities.MyVoxelMaps VoxelMaps { get; } = new Sandbox.Game.Entities.MyVoxelMaps();

        /// <summary>
        /// In this stub only the local user has admin rights, unlike the game, which also grants
        /// them to other users made administrators.
        /// </summary>
        public bool HasPlayerAdminRights(ulong steamId) => steamId == Sync.MyId;

        public bool IsAdminModeEnabled(long identityId) => m_adminIdentities.Contains(identityId);

        public bool IsAdminModeEnabled(ulong steamId)
        {
            var identity = MyPlayers.Static?.GetPlayer(new MyPlayer.PlayerId(steamId))?.Identity;
            return identity != null && IsAdminModeEnabled(identity.Id);
        }

        public void EnableAdminMode(ulong steamId, bool enabled)
        {
            var identity = MyPlayers.Static?.GetPlayer(new MyPlayer.PlayerId(steamId))?.Identity;
            if (identity == null)
                return;
            if (enabled)
                m_adminIdentities.Add(identity.Id);
            else
                m_adminIdentities.Remove(identity.Id);
        }

        // Starts a new session as the new-game screens do: the settings given, a fresh scene, the
        // local player with a new identity, the session components, then the world generator.
        public static void Start(string name, string description, string password, MyObjectBuilder_SessionSettings settings, IEnumerable<SerializableModReference> mods, List<MyWorkshopItem> workshopMods, MyWorldGenerator.Args generatorArgs)
        {
            var checkpoint = new MyObjectBuilder_Checkpoint
            {
                SessionName = name,
                Description = description,
                Settings = settings ?? new MyObjectBuilder_SessionSettings(),
                Mods = mods?.ToList() ?? new List<SerializableModReference>(),
            };
            var path = Path.Combine(MyFileSystem.SavesPath, MyFileSystem.SafeName(name));
            var session = Create(checkpoint, path);
            session.Password = password;
            MyWorldGenerator.GenerateWorld(session, generatorArgs);
            session.SetReady();
            session.Log.WriteLine($"Started session '{name}' ({session.Settings.GameMode}) with {session.m_loadedComponents.Count} session components");
        }

        // Loads the session saved in a session folder: its checkpoint and sector, upgraded by the game's compat helper.
        public static void Load(string sessionPath)
        {
            var checkpoint = MyLocalCache.LoadCheckpoint(sessionPath, out _);
            if (checkpoint == null)
                throw new IOException($"Cannot read the session checkpoint in {sessionPath}.");
            var sector = MyLocalCache.LoadSector(sessionPath, checkpoint.CurrentSector, out _);
            var session = Create(checkpoint, sessionPath, sector);
            session.SetReady();
        }

        private static MySession Create(MyObjectBuilder_Checkpoint checkpoint, string path, MyObjectBuilder_Sector sector = null)
        {
            Static?.Unload();
            var session = new Sandbox.Game.World.MySession();
            Static = session;
            session.Name = checkpoint.SessionName;
            session.Description = checkpoint.Description;
            session.Settings = checkpoint.Settings ?? new MyObjectBuilder_SessionSettings();
            session.ModReferences.AddRange(checkpoint.Mods ?? new List<SerializableModReference>());
            session.ElapsedGameTime = TimeSpan.FromTicks(checkpoint.ElapsedGameTime);
            session.CurrentPath = path;
            Directory.CreateDirectory(path);
            session.Persistence = new MySessionPersistence(path);
            session.Scene = new MyScene(checkpoint.SessionName);
            session.Scene.EntityActivated += entity => { if (entity.Parent == null) session.ForPersistence(p => p.AddEntity(entity)); };
            session.Scene.EntityDeactivated += entity => session.ForPersistence(p => p.RemoveEntity(entity));
            session.Scene.EntitySaveChanged += entity => session.ForPersistence(p => { if (entity.Save) p.AddEntity(entity); else p.RemoveEntity(entity); });
            session.Scene.EntityGroupChanged += (entity, type, previous, group) =>
            {
                if (group != null && group.EntityCount == 1)
                    session.ForPersistence(p => p.AddGroup(group));
                if (previous != null && previous.EntityCount == 0 && previous.Awaited.Count == 0)
                    session.ForPersistence(p => p.RemoveGroup(previous));
            };
            session.Scene.GroupLoaded += group => session.ForPersistence(p => p.AddGroup(group));
            OnLoading?.Invoke();
            MyIdentities.Static = new MyIdentities();
            MyPlayers.Static = new MyPlayers();
            session.CreateComponents();
            // A saved session's builders are upgraded before anything reads them, as the game's world-from-save operation does.
            if (sector != null)
                Sandbox.MySandboxGame.Static.SessionCompatHelper.FixSessionObjectBuilders(checkpoint, sector, session);
            MyIdentities.Static.Init(checkpoint.IdentityCollection);
            MyPlayers.Static.Init(checkpoint.PlayerData);
            MyPlayers.Static.CreateLocalPlayer(MyGameService.UserName);
            session.LoadComponents((checkpoint.SessionComponents ?? new List<MyObjectBuilder_SessionComponent>()).Concat(sector?.SessionComponents ?? new List<MyObjectBuilder_SessionComponent>()));
            foreach (var entity in sector?.SectorObjects ?? new List<MyObjectBuilder_EntityBase>())
                if (entity is MyObjectBuilder_Planet planet && planet.PlanetGenerator.HasValue)
                {
                    var minCorner = (planet.PositionAndOrientation?.Position ?? Vector3D.Zero) - new Vector3D(planet.Radius);
                    var made = (Sandbox.Game.Entities.MyPlanet)MyWorldGenerator.CreatePlanet(planet.StorageName, null, ref minCorner, 0, planet.Radius * 2, planet.EntityId, MyDefinitionManager.Get<Sandbox.Definitions.MyPlanetGeneratorDefinition>(planet.PlanetGenerator.Value), false, saved: planet);
                    if (File.Exists(VoxelsFile(path, made)))
                        made.Storage.Load(VoxelsFile(path, made));
                }
                else
                    session.Scene.LoadEntity(entity);
            return session;
        }

        private void SetReady()
        {
            // The persistence components and those they depend on (their viewers) become ready last, once the
            // local player's character and camera are in the world, so that their views keep the world around it loaded.
            var late = m_loadedComponents.Where(c => c is IMyPersistenceComponent).SelectMany(c => c.GetType().GetCustomAttributes<MyDependencyAttribute>(true).Select(d => d.Dependency).Append(c.GetType())).ToList();
            // Those with a forward dependency on them become ready after them, over the world they loaded.
            var after = m_loadedComponents.Where(c => c.GetType().GetCustomAttributes<MyForwardDependencyAttribute>(true).Any(d => late.Contains(d.Dependency))).ToList();
            foreach (var component in m_loadedComponents.Where(c => !late.Contains(c.GetType()) && !after.Contains(c)).ToList())
                Guard(component, "becoming ready", component.CallOnSessionReady);
            Ready = true;
            // The local player without a controlled entity gets one through the game's respawn component.
            if (LocalHumanPlayer != null && LocalHumanPlayer.ControlledEntity == null)
                Components.Get<Sandbox.Game.SessionComponents.MyRespawnComponent>()?.RequestRespawn(LocalHumanPlayer);
            foreach (var component in m_loadedComponents.Where(c => late.Contains(c.GetType())).Concat(after).ToList())
                Guard(component, "becoming ready", component.CallOnSessionReady);
            OnReady?.Invoke();
            Sandbox.Game.Gui.MyGuiScreenGamePlay.OnSessionReady(this);
        }

        private void Guard(MySessionComponent component, string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log.Error($"Session component {component.GetType().Name} failed {what}: {e}");
            }
        }

        // Whether a persistence component is unloading the entity (its top-most parent) this frame, not removing it from the world.
        internal bool IsUnloading(MyEntity entity) => m_loadedComponents.OfType<IMyPersistenceComponent>().Any(p => p.UnloadingEntities.Contains(entity.GetTopMostParent()));

        // The loaded persistence components, each told in turn (a failure is logged); not while the session unloads,
        // as an entity closed because the world is left stays in the save.
        private void ForPersistence(Action<IMyPersistenceComponent> action)
        {
            if (m_unloading)
                return;
            foreach (var component in m_loadedComponents)
                if (component is IMyPersistenceComponent persistence)
                    Guard(component, "tracking the scene", () => action(persistence));
        }

        private readonly List<(MySessionComponent Component, Type ObjectBuilderType)> m_created = new List<(MySessionComponent, Type)>();

        private void CreateComponents()
        {
            foreach (var entry in MySessionComponentRegistry.Ordered())
            {
                var definition = MySessionComponentRegistry.FindDefinition(entry);
                if (!entry.AlwaysOn && definition == null && entry.NeedsDefinition)
                    continue;
                MySessionComponent component;
                try
                {
                    component = (MySessionComponent)Activator.CreateInstance(entry.Type, true);
                }
                catch (Exception e)
                {
                    Log.Error($"Cannot create session component {entry.Type.Name}: {e.InnerException?.Message ?? e.Message}");
                    continue;
                }
                component.Session = this;
                component.ObjectBuilderType = entry.ObjectBuilderType;
                Components.Add(entry.Key, component);
                if (definition != null)
                    Guard(component, "loading its definition", () => component.CallLoadDefinition(definition));
                m_created.Add((component, entry.ObjectBuilderType));
            }
        }

        private void LoadComponents(IEnumerable<MyObjectBuilder_SessionComponent> saved)
        {
            var savedByType = new Dictionary<Type, MyObjectBuilder_SessionComponent>();
            foreach (var builder in saved ?? Enumerable.Empty<MyObjectBuilder_SessionComponent>())
                if (builder != null)
                    savedByType[builder.GetType()] = builder;
            foreach (var (component, builderType) in m_created)
                if (builderType != null && savedByType.TryGetValue(builderType, out var builder))
                    Guard(component, "loading its saved state", () => component.CallDeserialize(builder));

            foreach (var component in Components.Ordered)
            {
                Guard(component, "loading", component.CallOnLoad);
                m_loadedComponents.Add(component);
                Scheduler.RegisterAttributed(component);
            }
        }

        private MyUpdateScheduler Scheduler => GameUpdateScheduler;

        // One update frame: the game clock advances and the scheduler runs what falls due.
        public virtual void Update(TimeSpan elapsed)
        {
            if (!Ready)
                return;
            ElapsedGameTime += elapsed;
            ElapsedPlayTime += elapsed;
            GameplayFrameCounter++;
            foreach (var component in m_loadedComponents)
                if (component is MySessionComponentBase b && (b.UpdateOrder & MyUpdateOrder.BeforeSimulation) != 0)
                    Guard(component, "updating", b.UpdateBeforeSimulation);
            Scheduler.Advance(elapsed);
            foreach (var component in m_loadedComponents)
                if (component is MySessionComponentBase b && (b.UpdateOrder & MyUpdateOrder.AfterSimulation) != 0)
                    Guard(component, "updating", b.UpdateAfterSimulation);
        }

        public MyObjectBuilder_Checkpoint GetCheckpoint()
        {
            var checkpoint = new MyObjectBuilder_Checkpoint
            {
                SessionName = Name,
                Description = Description,
                Settings = Settings,
                Mods = ModReferences.ToList(),
                GameVersion = MyFinalBuildConstants.GAME_VERSION.ToString(),
                ElapsedGameTime = ElapsedGameTime.Ticks,
                LastSaveTime = DateTime.Now,
                IdentityCollection = MyIdentities.Static?.GetObjectBuilder(),
                PlayerData = MyPlayers.Static?.GetObjectBuilders(),
            };
            foreach (var component in m_loadedComponents)
            {
                if (!component.Serialized)
                    continue;
                MyObjectBuilder_SessionComponent builder = null;
                Guard(component, "saving", () => builder = component.CallSerialize());
                if (builder != null)
                    checkpoint.SessionComponents.Add(builder);
            }
            return checkpoint;
        }

        // The sector holds the voxel maps (planets, with their components), which the persistence chunks don't.
        public MyObjectBuilder_Sector GetSector()
        {
            var sector = new MyObjectBuilder_Sector();
            foreach (var planet in VoxelMaps.Instances.OfType<Sandbox.Game.Entities.MyPlanet>())
                sector.SectorObjects.Add(new MyObjectBuilder_Planet
                {
                    EntityId = planet.Id,
                    StorageName = planet.StorageName,
                    Radius = planet.AverageRadius,
                    PositionAndOrientation = new MyPositionAndOrientation(planet.WorldMatrix),
                    PlanetGenerator = planet.Generator?.Id,
                    ComponentContainer = planet.GetObjectBuilder().ComponentContainer,
                });
            return sector;
        }

        // The file in the session folder that keeps the voxels written to a planet's storage.
        private static string VoxelsFile(string path, Sandbox.Game.Entities.MyPlanet planet) => Path.Combine(path, planet.StorageName + ".voxels");

        // Saves the checkpoint and sector (with its planets' written voxels) into the session folder (or the folder given).
        public bool Save(string path = null)
        {
            Saving = true;
            try
            {
                // Saving under another name starts from a copy of the session's files (the persisted entities not loaded now).
                if (path != null && Path.GetFullPath(path) != Path.GetFullPath(CurrentPath))
                {
                    MyFileSystem.CopyAll(CurrentPath, path);
                    CurrentPath = path;
                    Persistence.Root = path;
                }
                ForPersistence(p => p.Save());
                foreach (var planet in VoxelMaps.Instances.OfType<Sandbox.Game.Entities.MyPlanet>())
                    planet.Storage.Save(VoxelsFile(CurrentPath, planet));
                var checkpoint = GetCheckpoint();
                return MyLocalCache.SaveSector(GetSector(), CurrentPath, checkpoint.CurrentSector) && MyObjectBuilderSerializer.SerializeXML(Path.Combine(CurrentPath, CheckpointFile), false, checkpoint);
            }
            finally
            {
                Saving = false;
            }
        }

        public void Unload()
        {
            OnBeginUnload?.Invoke();
            Sandbox.Game.Gui.MyGuiScreenGamePlay.OnSessionUnloading();
            VRage.Input.MyGameInput.Static.FocusManager.Clear();
            m_unloading = true;
            void UnloadComponent(MySessionComponent component)
            {
                Scheduler.UnregisterAttributed(component);
                Guard(component, "unloading", component.CallOnUnload);
            }
            // The persistence closes first, while the entities it keeps are still in the scene.
            foreach (var component in m_loadedComponents.Where(c => c is IMyPersistenceComponent).ToList())
            {
                UnloadComponent(component);
                m_loadedComponents.Remove(component);
            }
            Scene?.Unload();
            VRage.Systems.CoordinateSystem.MyCoordinateSystem.Static.Clear();
            for (int i = m_loadedComponents.Count - 1; i >= 0; i--)
                UnloadComponent(m_loadedComponents[i]);
            m_loadedComponents.Clear();
            Scheduler.Clear();
            VRage.Game.Entity.MyEntity.CloseMarked();
            Ready = false;
            if (Static == this)
            {
                Static = null;
                MyPlayers.Static = null;
                MyIdentities.Static = null;
            }
            OnUnloaded?.Invoke();
        }
    }

    // Session component classes found by their attributes in the engine and game assemblies.
    internal static class MySessionComponentRegistry
    {
        internal sealed class Entry
        {
            public Type Type;
            public Type Key;
            public Type ObjectBuilderType;
            public bool AlwaysOn;
            public bool NeedsDefinition;
            public int Priority;
        }

        private static readonly object s_lock = new object();
        private static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();
        private static readonly Dictionary<Type, Entry> s_entries = new Dictionary<Type, Entry>();

        private static void Scan()
        {
            var engine = typeof(MySession).Assembly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || s_scanned.Contains(assembly))
                    continue;
                if (assembly != engine && !assembly.GetReferencedAssemblies().Any(a => a.Name == engine.GetName().Name))
                    continue;
                s_scanned.Add(assembly);
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                {
                    if (type.IsAbstract || !typeof(MySessionComponent).IsAssignableFrom(type))
                        continue;
                    var attribute = type.GetCustomAttribute<MySessionComponentAttribute>(false);
                    var descriptor = type.GetCustomAttribute<MySessionComponentDescriptorAttribute>(false);
                    if (attribute == null && descriptor == null)
                        continue;
                    var loadDefinition = type.GetMethod("LoadDefinition", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    var initFromDefinition = type.GetMethod("InitFromDefinition", BindingFlags.Instance | BindingFlags.Public);
                    s_entries[type] = new Entry
                    {
                        Type = type,
                        Key = attribute?.Override ?? descriptor?.Override ?? type,
                        ObjectBuilderType = attribute?.ObjectBuilderType ?? descriptor?.ObjectBuilderType,
                        AlwaysOn = (attribute?.AlwaysOn ?? false) || (descriptor?.AlwaysOn ?? false),
                        NeedsDefinition = (loadDefinition != null && loadDefinition.DeclaringType != typeof(MySessionComponent) && loadDefinition.DeclaringType != typeof(MySessionComponentBase))
                            || (initFromDefinition != null && initFromDefinition.DeclaringType != typeof(MySessionComponentBase)),
                        Priority = descriptor?.Priority ?? 1000,
                    };
                }
            }
        }

        // The component classes to create, overridden ones left out, each after the components it depends on.
        public static List<Entry> Ordered()
        {
            lock (s_lock)
            {
                Scan();
                var overridden = new HashSet<Type>(s_entries.Values.Where(e => e.Key != e.Type).Select(e => e.Key));
                var active = s_entries.Values.Where(e => !overridden.Contains(e.Type)).OrderBy(e => e.Priority).ThenBy(e => e.Type.FullName).ToList();
                var byKey = new Dictionary<Type, Entry>();
                foreach (var entry in active)
                {
                    byKey[entry.Type] = entry;
                    byKey[entry.Key] = entry;
                }
                var result = new List<Entry>();
                var visiting = new HashSet<Entry>();
                void Visit(Entry entry)
                {
                    if (result.Contains(entry) || !visiting.Add(entry))
                        return;
                    foreach (var dependency in entry.Type.GetCustomAttributes<MyDependencyAttribute>(true))
                        if (dependency.Dependency != null && byKey.TryGetValue(dependency.Dependency, out var needed))
                            Visit(needed);
                    result.Add(entry);
                }
                foreach (var entry in active)
                    Visit(entry);
                return result;
            }
        }

        public static MySessionComponentDefinition FindDefinition(Entry entry)
        {
            MySessionComponentDefinition byName = null;
            foreach (var definition in MyDefinitionManager.GetOfType<MySessionComponentDefinition>())
            {
                if (entry.ObjectBuilderType != null && definition.Id.TypeId == entry.ObjectBuilderType)
                    return definition;
                if (byName == null && (definition.GetType().Name == entry.Type.Name + "Definition" || definition.GetType().Name == entry.Key.Name + "Definition"))
                    byName = definition;
            }
            return byName;
        }
    }
}
