// Stand-in for the engine's VRage.Game.AI: behavior tree action attributes and node states.
using System;

namespace VRage.Game.AI
{
    public enum MyBehaviorTreeState : sbyte
    {
        ERROR = -1,
        NOT_TICKED = 0,
        SUCCESS = 1,
        FAILURE = 2,
        RUNNING = 3,
    }

    public enum MyBehaviorTreeActionType
    {
        INIT,
        BODY,
        POST,
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class MyBehaviorTreeActionAttribute : Attribute
    {
        public readonly string ActionName;
        public readonly MyBehaviorTreeActionType ActionType;
        public bool ReturnsRunning = true;

        public MyBehaviorTreeActionAttribute(string actionName, MyBehaviorTreeActionType type = MyBehaviorTreeActionType.BODY)
        {
            ActionName = actionName;
            ActionType = type;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class BTParamAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class BTOutAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class BTInAttribute : Attribute
    {
    }
}
