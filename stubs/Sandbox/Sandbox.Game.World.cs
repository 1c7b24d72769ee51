// Stand-in for the engine's Sandbox.Game.World: [PreloadRequired] classes' static constructors run at the start, the game's view of the session, the world generator and its operations found by attribute, a plain spherical planet made from its container definition (a saved one with its components' saved state), the session compat helper, saving (as another name, which the session takes), and loading/leaving a session from the menus (workshop worlds only from a folder already there).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Sandbox.Definitions;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders.Scene;
using VRageMath;

namespace Sandbox.Game.World
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PreloadRequiredAttribute : Attribute
    {
        // Runs the static constructors of the [PreloadRequired] classes of the game's assemblies (their registrations).
        internal static void RunStaticConstructors()
        {
            var engine = typeof(PreloadRequiredAttribute).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(a => a.Name == engine))
                    continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => t.IsDefined(typeof(PreloadRequiredAttribute), false)))
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
        }
    }

    public class MySession : VRage.Session.MySession
    {
        public static new MySession Static => VRage.Session.MySession.Static as MySession;
    }

    public static class MyWorldGenerator
    {
        [AttributeUsage(AttributeTargets.Class)]
        public class OperationTypeAttribute : Attribute
        {
            public readonly Type ObjectBuilderType;

            public OperationTypeAttribute(Type objectBuilderType) { ObjectBuilderType = objectBuilderType; }
        }

        public struct Args
        {
            public MyDefinitionId Scenario;
        }

        private static Dictionary<Type, Type> s_operations;

        public static MyWorldGeneratorOperationBase CreateOperation(MyObjectBuilder_WorldGeneratorOperation builder)
        {
            if (s_operations == null)
            {
                s_operations = new Dictionary<Type, Type>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic)
                        continue;
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var type in types)
                        if (!type.IsAbstract && typeof(MyWorldGeneratorOperationBase).IsAssignableFrom(type) && type.GetCustomAttribute<OperationTypeAttribute>() is OperationTypeAttribute attribute)
                            s_operations[attribute.ObjectBuilderType] = type;
                }
            }
            if (builder == null || !s_operations.TryGetValue(builder.GetType(), out var operationType))
                return null;
            var operation = (MyWorldGeneratorOperationBase)Activator.CreateInstance(operationType, true);
            operation.Init(builder);
            return operation;
        }

        // Runs the world generator operations that the scenario definition lists, in order.
        public static void GenerateWorld(VRage.Session.MySession session, Args args)
        {
            if (args.Scenario.TypeId.IsNull)
                return;
            var scenario = MyDefinitionManager.Get<MyDefinitionBase>(args.Scenario, false);
            if (scenario == null)
                return;
            foreach (var member in scenario.GetType().GetFields().Cast<MemberInfo>().Concat(scenario.GetType().GetProperties()))
            {
                var value = member is FieldInfo f ? f.GetValue(scenario) : ((PropertyInfo)member).GetValue(scenario);
                if (!(value is IEnumerable list) || value is string)
                    continue;
                foreach (var item in list)
                    if (item is MyObjectBuilder_WorldGeneratorOperation builder)
                        CreateOperation(builder)?.Apply(session);
            }
        }

        // The plain planet: a sphere of the given diameter, with the components that its container
        // definition (Planet, the generator's subtype) names, active in the session's scene.
        // A saved planet is made with its saved components' state.
        public static MyEntity CreatePlanet(string storageName, string planetName, ref Vector3D positionMinCorner, int seed, float size, long entityId, MyPlanetGeneratorDefinition generatorDef, bool addGPS, bool userCreated = false, MyObjectBuilder_Planet saved = null)
        {
            var session = VRage.Session.MySession.Static;
            var planet = new Sandbox.Game.Entities.MyPlanet { Scene = session.Scene, Generator = generatorDef };
            planet.InitPlanet(storageName, positionMinCorner, size / 2, size / 2, size / 2);
            planet.InitFromDefinition(MyDefinitionManager.Get<MyContainerDefinition>(new MyDefinitionId(typeof(MyObjectBuilder_Planet), generatorDef.Id.SubtypeName), false), saved ?? (entityId != 0 ? new MyObjectBuilder_Planet { EntityId = entityId } : null));
            session.VoxelMaps.Add(planet);
            session.Scene.ActivateEntity(planet);
            return planet;
        }
    }

    public abstract class MyWorldGeneratorOperationBase
    {
        private MyObjectBuilder_WorldGeneratorOperation m_builder;

        public abstract void Apply(VRage.Session.MySession session);

        public virtual void Init(MyObjectBuilder_WorldGeneratorOperation builder) { m_builder = builder; }

        public virtual MyObjectBuilder_WorldGeneratorOperation GetObjectBuilder()
            => (MyObjectBuilder_WorldGeneratorOperation)VRage.ObjectBuilders.MyObjectBuilderSerializer.CreateNewObject(m_builder?.GetType() ?? typeof(MyObjectBuilder_WorldGeneratorOperation));
    }

    public class MySessionCompatHelper
    {
        protected readonly Dictionary<MyDefinitionId, MyDefinitionId> m_blockReplacement = new Dictionary<MyDefinitionId, MyDefinitionId>();
        protected readonly Dictionary<MyDefinitionId, MyDefinitionId> m_itemReplacement = new Dictionary<MyDefinitionId, MyDefinitionId>();

        public virtual void FixSessionComponentObjectBuilders(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector) { }

        public virtual void FixSessionObjectBuilders(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector, VRage.Session.MySession session)
            => FixSessionComponentObjectBuilders(checkpoint, sector);

        public virtual void CheckAndFixScene(MyObjectBuilder_Scene subScene, Version version) { }
    }

    public static class MyAsyncSaving
    {
        public static void Start(Action<bool> callback = null, string customName = null)
        {
            var session = VRage.Session.MySession.Static;
            // Saved under another name, the session takes that name.
            if (session != null && customName != null)
                session.Name = Path.GetFileName(customName);
            bool saved = session != null && session.Save(customName == null || Path.IsPathRooted(customName) ? customName : Sandbox.Engine.Networking.MyLocalCache.GetSessionSavesPath(customName, false, false));
            callback?.Invoke(saved);
        }
    }

    public static class MySessionLoadingHelper
    {
        // The menus close as the saved world loads.
        public static void LoadSingleplayerSession(string sessionPath)
        {
            Sandbox.Graphics.GUI.MyScreenManager.CloseAllScreensNowExcept(null);
            VRage.Session.MySession.Load(sessionPath);
        }

        public static void UnloadAndExitToMenu()
        {
            VRage.Session.MySession.Static?.Unload();
            var menu = Sandbox.Game.GUI.MyGuiScreenMainMenu.CreateNewMainMenuCallback?.Invoke(false);
            if (menu != null)
                Sandbox.Graphics.GUI.MyScreenManager.AddScreen(menu);
        }

        // Nothing is downloaded: a workshop world loads only from a copy of its folder that is already there.
        public static void CreateAndLoadWorkshopWorld(VRage.GameServices.MyWorkshopItem world)
        {
            if (string.IsNullOrEmpty(world?.Folder) || !File.Exists(Path.Combine(world.Folder, VRage.Session.MySession.CheckpointFile)))
                return;
            var path = Sandbox.Engine.Networking.MyLocalCache.GetSessionSavesPath(world.Title ?? world.Id.ToString(), false);
            foreach (var file in Directory.GetFiles(world.Folder, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(path, file.Substring(world.Folder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            LoadSingleplayerSession(path);
        }

        // The offline service resolves no workshop mods, so there are never mismatched ones to ask about.
        public static void CheckMismatchmods(List<VRage.GameServices.MyWorkshopItem> mismatchMods, Action<VRage.Game.ModAPI.ResultEnum> callback)
            => callback?.Invoke(VRage.Game.ModAPI.ResultEnum.YES);

        public static string GetLoadingScreenBackgroundScenario(MyDefinitionId scenario) => null;
    }
}
