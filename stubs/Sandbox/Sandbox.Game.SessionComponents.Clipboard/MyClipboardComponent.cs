// Stand-in for the engine's Sandbox.Game.SessionComponents.Clipboard: the clipboard session component, which keeps the copied scene and the floating object to paste, and offers the copy, cut and blueprint events.
using System;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Session;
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

        protected override void OnLoad()
        {
            base.OnLoad();
            Static = this;
        }

        protected override void OnUnload()
        {
            if (Static == this)
                Static = null;
            base.OnUnload();
        }

        public void ActivateFloatingObjectClipboard(MyObjectBuilder_EntityBase floatingObject, Vector3 offset, float scale) => CopiedFloatingObject = floatingObject;
    }
}
