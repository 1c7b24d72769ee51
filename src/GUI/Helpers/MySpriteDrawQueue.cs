/*
 * Collects text and sprite draw commands for one batch and sends them to the renderer in one
 * flush. Each Draw method takes a pooled command, sets its required fields, enqueues it and
 * returns it, so the caller can chain more setters such as Color or Depth before the flush. Issue
 * optionally sorts by depth, issues each command, then returns it to its pool and empties the
 * list. Dispose flushes without sorting, so a using block draws everything at its end.
 */
using System;
using System.Collections.Generic;
using Sandbox.Gui.Utility;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.GUI.Helpers
{
    public class MySpriteDrawQueue : IDisposable
    {
        private readonly List<MySpriteCommandBase> m_commandQueue = new List<MySpriteCommandBase>();

        public MyDrawTextureCommand DrawSpriteNormalized(string path, Vector2 positionNormalized, Vector2 sizeNormalized)
        {
            // A null path or text throws here, when the command is queued, rather than later
            // inside Issue.
            if (path == null) throw new ArgumentNullException(nameof(path));

            var command = Get<MyDrawTextureCommand>();
            // The position and size are given in normalized GUI units and converted to screen
            // pixels for the destination rectangle.
            RectangleF rect = new RectangleF(MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(positionNormalized), MyGuiManager.GetScreenSizeFromNormalizedSize(sizeNormalized));
            command.Texture(path).DestinationRectangle(rect);

            Enqueue(command);
            return command;
        }

        public MyDrawTextureCommand DrawSprite(string path, RectangleF screenDest)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            var command = Get<MyDrawTextureCommand>();
            command.Texture(path)
                .DestinationRectangle(screenDest);

            Enqueue(command);
            return command;
        }

        public MyDrawTextCommand DrawStringNormalized(string text, Vector2 positionNormalized, bool fullClient = false, MyStringHash? font = null)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));

            var command = Get<MyDrawTextCommand>();
            command
                .Text(text)
                .ScreenCoord(MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(positionNormalized, fullClient))
                .Font(font ?? MyGuiConstants.DEFAULT_FONT);

            Enqueue(command);
            return command;
        }

        public MyDrawTextCommand DrawString(string text, Vector2 screenCoord, MyStringHash? font = null)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));

            var command = Get<MyDrawTextCommand>();
            command
                .Text(text)
                .ScreenCoord(screenCoord)
                .Font(font ?? MyGuiConstants.DEFAULT_FONT);

            Enqueue(command);
            return command;
        }

        public void Issue(bool sortDepth = false)
        {
            if(sortDepth)
            {
                // Without sorting, commands are issued in the order they were enqueued.
                m_commandQueue.Sort(MySpriteCommandComparer.Instance);
            }

            int count = m_commandQueue.Count;
            for (int i = 0; i < count; ++i)
            {
                m_commandQueue[i].Issue();
                // Once Return runs, the command is reset and back in the pool. A reference the
                // caller kept from a Draw method must not be used after Issue.
                m_commandQueue[i].Return();
            }
            m_commandQueue.Clear();
        }

        public void Dispose()
        {
            Issue();
        }

        private void Enqueue(MySpriteCommandBase command)
        {
            // The current count becomes the command's insertion index. The comparer uses it as the
            // tie-breaker, and it restarts at 0 after each flush.
            command.Order = m_commandQueue.Count;
            m_commandQueue.Add(command);
        }

        private static TCommand Get<TCommand>() where TCommand : MySpriteCommandBase, new()
        {
            return MySpriteCommandBase.Get<TCommand>();
        }
    }
}
