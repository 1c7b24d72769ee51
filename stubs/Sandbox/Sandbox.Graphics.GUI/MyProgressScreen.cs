// Stand-in for the engine's Sandbox.Graphics.GUI: a progress screen keeps its message and cancel token and, shown, closes on the update after its hooked task is done (its finish called); an old-style message box keeps its result.
using System;
using ParallelTasks;
using VRage;
using VRageMath;

namespace Sandbox.Graphics.GUI
{
    public class MyProgressScreen : MyGuiScreenBase
    {
        public static Type InstanceType { get; set; } = typeof(MyProgressScreen);

        // Made, not yet shown: its caller adds it.
        public static MyProgressScreen Create(string message, CancelToken cancelToken = null) =>
            (MyProgressScreen)Activator.CreateInstance(InstanceType, message, cancelToken);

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

        private IMyAsyncResult m_task;
        private Action<IMyAsyncResult> m_finish;

        // The task started now; once it is done, its finish is called on the screen's update and the screen closes.
        public void HookTask(Func<IMyAsyncResult> start, Action<IMyAsyncResult> finish)
        {
            m_task = start();
            m_finish = finish;
        }

        public override bool Update(bool hasFocus)
        {
            if (m_finish != null && m_task.IsCompleted)
            {
                var finish = m_finish;
                m_finish = null;
                finish(m_task);
                CloseScreen();
            }
            return base.Update(hasFocus);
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
