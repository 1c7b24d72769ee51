// Stand-in for the engine's VRage.Game.Entity.UseObject: the use action flags, use objects and their action texts, and the use object classes found by the [MyUseObject] dummy name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;

namespace VRage.Game.Entity.UseObject
{
    [Flags]
    public enum UseActionEnum
    {
        None = 0,
        Manipulate = 1,
        OpenTerminal = 2,
        OpenInventory = 4,
        UseFinished = 8,
        Close = 16,
        PickUp = 32,
        BuildAndRepair = 64,
        Open = 128,
        Use = 256,
        Use1 = 512,
        UseInteractive = 1024,
        InteractRelease = 2048,
        InteractCancel = 4096,
        DetailedInfo = 8192,
        ForceUse = 16384,
    }
}

namespace VRage.Game.Entity.UseObject
{
    public struct MyActionDescription
    {
        public MyStringId Text;
        public string Icon;
        public bool IsPrimary;
        public object[] FormatParams;
        public bool IsTextControlHint;
        public MyStringId? JoystickText;
        public object[] JoystickFormatParams;
        public MyStringId? ShowForGamepad;
    }

    public interface IMyUseObject
    {
        MyEntity Owner { get; }
        MyModelDummy Dummy { get; }
        MatrixD ActivationMatrix { get; }
        MatrixD WorldMatrix { get; }
        uint RenderObjectID { get; }
        int InstanceID { get; }
        bool ShowOverlay { get; }
        UseActionEnum SupportedActions { get; }
        bool ContinuousUsage { get; }
        bool PlayIndicatorSound { get; }
        UseActionEnum GetPrimaryAction();
        UseActionEnum GetContinuousAction();
        void Use(UseActionEnum actionEnum, MyEntity user);
        MyActionDescription GetActionInfo(UseActionEnum actionEnum);
        bool HandleInput();
        void OnSelectionLost();
        bool IsActionSupported(UseActionEnum action);
    }

    public abstract class MyUseObjectBase : IMyUseObject
    {
        protected MyUseObjectBase(MyEntity owner, MyModelDummy dummy)
        {
            Owner = owner;
            Dummy = dummy;
        }

        public MyEntity Owner { get; protected set; }
        public MyEntity Parent { get; protected set; }
        public MyModelDummy Dummy { get; }
        public abstract MatrixD ActivationMatrix { get; }
        public abstract MatrixD WorldMatrix { get; }
        public virtual uint RenderObjectID => 0;
        public virtual int InstanceID => -1;
        public virtual bool ShowOverlay => false;
        public abstract UseActionEnum SupportedActions { get; }
        public virtual bool ContinuousUsage => false;
        public virtual bool PlayIndicatorSound => false;
        public abstract UseActionEnum GetPrimaryAction();
        public virtual UseActionEnum GetContinuousAction() => UseActionEnum.None;
        public abstract void Use(UseActionEnum actionEnum, MyEntity user);
        public abstract MyActionDescription GetActionInfo(UseActionEnum actionEnum);
        public virtual bool HandleInput() => false;
        public virtual void OnSelectionLost() { }
        public virtual void OnSelectionEnter() { }
        public virtual void SetInstanceID(int id) { }
        public virtual void Dispose() { }
        public virtual bool IsInteractionBtnKeyValid(MyStringId buttonKey) => true;
        public bool IsActionSupported(UseActionEnum action) => (SupportedActions & action) == action;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MyUseObjectAttribute : Attribute
    {
        public readonly string DummyName;

        public MyUseObjectAttribute(string dummyName) => DummyName = dummyName;
    }

    public static class MyUseObjectFactory
    {
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();

        public static Type FindType(string dummyName)
        {
            lock (s_types)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic || !s_scanned.Add(assembly))
                        continue;
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var type in types)
                        if (!type.IsAbstract && typeof(IMyUseObject).IsAssignableFrom(type))
                            foreach (MyUseObjectAttribute attribute in type.GetCustomAttributes(typeof(MyUseObjectAttribute), false))
                                s_types[attribute.DummyName] = type;
                }
                if (dummyName == null)
                    return null;
                if (s_types.TryGetValue(dummyName, out var exact))
                    return exact;
                var parts = dummyName.Split('_');
                for (var i = 0; i < parts.Length; i++)
                    if (s_types.TryGetValue(parts[i], out var type))
                        return type;
                return null;
            }
        }

        public static IMyUseObject CreateUseObject(string dummyName, MyEntity owner, MyModelDummy dummy, uint key)
        {
            var type = FindType(dummyName);
            if (type == null)
                return null;
            if (type.GetConstructor(new[] { typeof(MyEntity), typeof(MyModelDummy), typeof(uint) }) != null)
                return (IMyUseObject)Activator.CreateInstance(type, owner, dummy, key);
            return (IMyUseObject)Activator.CreateInstance(type, owner, dummy);
        }
    }
}
