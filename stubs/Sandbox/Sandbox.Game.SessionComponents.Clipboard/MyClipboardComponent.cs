// Stand-in for the engine's Sandbox.Game.SessionComponents.Clipboard: the clipboard session component, which keeps the copied scene and the floating object to paste (pasted by the next primary click where the local character looks), and offers the copy, cut and blueprint events: its keys copy the grid the local character looks at (raising the copy events) and make the copied grid a blueprint.
using System;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Input;
using VRage.Input.Input;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.SessionComponents.Clipboard
{
    [MySessionComponent(AlwaysOn = true)]
    public class MyClipboardComponent : MySessionComponent
    {
        public static MyClipboardComponent Static { get; private set; }

        public static event Action<MyObjectBuilder_Scene> OnBlueprintCreated;

        public event Action<MyObjectBuilder_Scene> OnBeforeGridCopied;
        public event Action<MyObjectBuilder_Scene> OnAfterGridCopied;
        public event Action<MyEntity> OnGridCut;

        public MyObjectBuilder_Scene CopiedScene { get; set; }
        public MyObjectBuilder_EntityBase CopiedFloatingObject { get; private set; }

        // The copy and blueprint keys (bound by their control definitions) go to the clipboard while the game has the input.
        private readonly MyInputContext m_keysContext = new MyInputContext("ClipboardKeys");

        protected override void OnLoad()
        {
            base.OnLoad();
            Static = this;
            m_keysContext.RegisterAction(MyStringHash.GetOrCompute("CopyGrid"), CopyGrid);
            m_keysContext.RegisterAction(MyStringHash.GetOrCompute("CreateBlueprint"), () => { if (CopiedScene != null) OnBlueprintCreated?.Invoke(CopiedScene); });
            m_keysContext.Push();
        }

        protected override void OnUnload()
        {
            m_keysContext.Pop();
            if (Static == this)
                Static = null;
            base.OnUnload();
        }

        // The grid the local character looks at, as it is saved, in a scene (with fresh ids, so the copy stands beside it): its listeners filter it before it is kept and take it up after.
        private void CopyGrid()
        {
            var grid = MySession.Static.LocalCharacter?.Components.Get<MyTargetingComponentBase>()?.Detected.Entity?.GetTopMostParent();
            if (grid?.Components.Get<VRage.Components.Entity.CubeGrid.MyGridDataComponent>() == null)
                return;
            var scene = new MyObjectBuilder_Scene();
            scene.Entities.Add(grid.GetObjectBuilder(true));
            grid.Scene.RemapObject(scene);
            OnBeforeGridCopied?.Invoke(scene);
            CopiedScene = scene;
            OnAfterGridCopied?.Invoke(scene);
        }

        // The floating object waits for the next primary click, which its context (on the tools layer, on top) takes.
        private readonly MyInputContext m_pasteContext = new MyInputContext("Clipboard") { Layer = MyInputContextLayer.LayerTools };

        public void ActivateFloatingObjectClipboard(MyObjectBuilder_EntityBase floatingObject, Vector3 offset, float scale)
        {
            CopiedFloatingObject = floatingObject;
            m_pasteContext.RegisterAction(MyStringHash.GetOrCompute(MyControlsGeneral.PRIMARY_TOOL_ACTION.String), MyInputStateFlags.IsNewPressed, PasteFloatingObject);
            m_pasteContext.Push();
        }

        // Its item lies where the local character looks: at what its detector finds, or as far ahead as it reaches.
        private void PasteFloatingObject()
        {
            m_pasteContext.Pop();
            var item = (CopiedFloatingObject as MyObjectBuilder_FloatingObject)?.Item;
            CopiedFloatingObject = null;
            var targeting = MySession.Static.LocalCharacter?.Components.Get<MyTargetingComponentBase>();
            if (item == null || targeting == null)
                return;
            var aim = targeting.AimTransform.TransformMatrix;
            var at = targeting.Detected.Entity != null ? targeting.Detected.Position : aim.Translation + aim.Forward * targeting.GetDetectionDistance();
            MyFloatingObjects.Instance.Spawn(MyInventoryItem.Create(item), at, aim.Forward, aim.Up, null);
        }
    }
}
