// Stand-in for the engine's Sandbox.Graphics.GUI: a progress screen keeps its message and cancel token; an old-style message box keeps its result.
using System;
using ParallelTasks;
using VRage;
using VRageMath;

namespace Sandbox.Graphics.GUI
{
    public class MyProgressScreen : MyGuiScreenBase
    {
        public static Type InstanceType { get; set; } = typeof(MyProgressScreen);

        public static MyProgressScreen Create(string message, CancelToken cancelToken = null)
        {
            var screen = (MyProgressScreen)Activator.CreateInstance(InstanceType, message, cancelToken);
            MyGuiSandbox.AddScreen(screen);
            return screen;
        }

        public MyProgressScreen(string message, CancelToken cancelToken)
        {
            ProgressMessage = message;
            CancellationToken = cancelToken;
        }

        public string ProgressMessage { get; private set; }
        public CancelToken CancellationToken { get; }
        protected virtual bool CreateDefaultControls => true;

        public override string GetFriendlyName() => "MyProgressScreen";

        public virtual void SetProgressMessage(string message) => ProgressMessage = message;

        public void HookTask(Func<IMyAsyncResult> start, Action<IMyAsyncResult> finish)
        {
            var result = start();
            finish(result);
            CloseScreen();
        }

        public virtual void SetPanelSize(Vector2 panelSize) => Size = panelSize;
    }

    public class MyGuiScreenMessageBox
    {
        public enum ResultEnum
        {
            YES,
            NO,
            CANCEL,
        }
    }

    public struct MyAtlasTextureCoordinate
    {
        public Vector2 Offset;
        public Vector2 Size;
    }
}
