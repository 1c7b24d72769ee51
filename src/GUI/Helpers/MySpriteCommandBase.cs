/*
 * Base type for deferred sprite commands, with one object pool for each concrete command type.
 * Get<TCommand> takes an instance from that type's queue, or creates one if the queue is empty. A
 * command's own Return override resets it and passes it back to the protected Return<TCommand>.
 * MySpriteCommandComparer orders commands by depth, breaking ties with Order.
 */
using System;
using System.Collections.Generic;
using VRageMath;

namespace Medieval.GUI.Helpers
{
    public abstract class MySpriteCommandBase
    {
        /// <summary>
        /// A static field in a generic type is separate for each type argument, so each TCommand
        /// gets its own queue.
        /// </summary>
        private struct pool<TCommand> where TCommand : MySpriteCommandBase, new()
        {
            private static Queue<TCommand> m_queue = new Queue<TCommand>();

            /// <summary>
            /// The static constructor runs the first time each TCommand pool is used, and fills its
            /// queue with 8 instances.
            /// </summary>
            static pool()
            {
                const int initCapasity = 8;
                for (int i = 0; i < initCapasity; ++i) m_queue.Enqueue(new TCommand());
            }

            public static TCommand Get()
            {
                // An empty pool never fails. It allocates instead, and returned instances then add
                // to the queue.
                if (m_queue.Count == 0) return new TCommand();
                else return m_queue.Dequeue();
            }
            public static void Return(TCommand cmd)
            {
                m_queue.Enqueue(cmd);
            }
        }

        /// <summary>
        /// Order holds the insertion index that the draw queue sets. It is used only to break depth
        /// ties.
        /// </summary>
        internal int Order;

        public abstract float SpriteDepth { get; set; }
        public abstract Color ColorMask { get; set; }
        public abstract void Issue();
        public abstract void Return();

        internal static TCommand Get<TCommand>() where TCommand : MySpriteCommandBase, new()
        {
            return pool<TCommand>.Get();
        }

        protected static void Return<TCommand>(TCommand cmd) where TCommand : MySpriteCommandBase, new()
        {
            pool<TCommand>.Return(cmd);
        }
    }

    internal class MySpriteCommandComparer : IComparer<MySpriteCommandBase>
    {
        public static readonly MySpriteCommandComparer Instance = new MySpriteCommandComparer();

        public int Compare(MySpriteCommandBase x, MySpriteCommandBase y)
        {
            // Commands sort by ascending depth. List.Sort is not stable, so on equal depth the
            // insertion order decides. For example, two commands at depth 0.5 with Order 2 and 0
            // come out as 0 then 2.
            int sign = Math.Sign(x.SpriteDepth - y.SpriteDepth);
            if(sign == 0)
            {
                return x.Order - y.Order;
            }
            else
            {
                return sign;
            }
        }
    }
}
