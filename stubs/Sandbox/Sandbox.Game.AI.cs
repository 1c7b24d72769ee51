// Stand-in for the engine's Sandbox.Game.AI: bots, their targets and memory, the AI session component keeping the bots created; nothing thinks by itself.
using System;
using System.Collections.Generic;
using Sandbox.Definitions;
using Sandbox.Game.AI.Navigation;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game.Entity;
using VRage.Session;
using VRageMath;

namespace Sandbox.Game.AI
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TargetTypeAttribute : Attribute
    {
        public readonly string TargetType;

        public TargetTypeAttribute(string targetType) { TargetType = targetType; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MyBehaviorDescriptorAttribute : Attribute
    {
        public readonly string DescriptorCategory;

        public MyBehaviorDescriptorAttribute(string category) { DescriptorCategory = category; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BehaviorActionImplAttribute : Attribute
    {
        public readonly Type ImplLogicType;

        public BehaviorActionImplAttribute(Type logicType) { ImplLogicType = logicType; }
    }

    public enum MyAiTargetEnum
    {
        NONE,
        GRID,
        BLOCK,
        ENTITY,
        VOXEL,
        VOXEL_ORE,
        PLAYER,
        COMPOUND_BLOCK,
    }

    public interface IMyBot
    {
        bool IsValidForUpdate { get; }
    }

    public interface IMyEntityBot : IMyBot
    {
        MyEntity BotEntity { get; }
    }

    public class MyAgentBot : IMyEntityBot
    {
        public MyAgentBot(MyEntity entity, MyAgentDefinition definition)
        {
            AgentEntity = entity;
            AgentDefinition = definition;
            Navigation = new MyBotNavigation(entity);
        }

        public MyEntity AgentEntity { get; }
        public MyEntity BotEntity => AgentEntity;
        public MyAgentDefinition AgentDefinition { get; }
        public MyBotNavigation Navigation { get; }
        public MyAiTargetBase AiTarget { get; set; }
        public bool IsValidForUpdate => AgentEntity != null && !AgentEntity.MarkedForClose;
    }

    public class MyHumanoidBot : MyAgentBot
    {
        public MyHumanoidBot(MyEntity entity, MyHumanoidBotDefinition definition) : base(entity, definition)
        {
            HumanoidDefinition = definition;
        }

        public MyHumanoidBotDefinition HumanoidDefinition { get; }
    }

    public class MyBBMemoryTarget
    {
        public MyAiTargetEnum TargetType;
        public long? EntityId;
        public Vector3I BlockPosition;
        public BlockId? CompoundId;
        public int WeaponHardness;

        public static void SetTargetEntity(ref MyBBMemoryTarget target, MyAiTargetEnum targetType, long entityId)
        {
            target = target ?? new MyBBMemoryTarget();
            target.TargetType = targetType;
            target.EntityId = entityId;
            target.CompoundId = null;
        }

        public static void SetTargetBlock(ref MyBBMemoryTarget target, Vector3I blockPosition, long gridEntityId, BlockId? blockId, int weaponHardness)
        {
            target = target ?? new MyBBMemoryTarget();
            target.TargetType = MyAiTargetEnum.BLOCK;
            target.EntityId = gridEntityId;
            target.BlockPosition = blockPosition;
            target.CompoundId = blockId;
            target.WeaponHardness = weaponHardness;
        }

        public static void SetTargetVoxel(ref MyBBMemoryTarget target, Vector3I voxelPosition, long entityId)
        {
            target = target ?? new MyBBMemoryTarget();
            target.TargetType = MyAiTargetEnum.VOXEL;
            target.EntityId = entityId;
            target.BlockPosition = voxelPosition;
            target.CompoundId = null;
        }
    }

    public abstract class MyAiTargetBase
    {
        protected readonly IMyEntityBot m_user;
        protected readonly MyAgentBot m_bot;
        protected MyAiTargetEnum m_currentTarget;
        protected MyEntity m_targetEntity;
        protected Vector3I m_targetCube;
        protected Vector3I m_targetInVoxelCoord;
        protected Vector3D m_targetPosition;
        protected readonly List<MyEntity> m_tmpEntities = new List<MyEntity>();
        protected readonly Dictionary<MyEntity, int> m_unreachableEntities = new Dictionary<MyEntity, int>();

        protected MyAiTargetBase(IMyEntityBot bot)
        {
            m_user = bot;
            m_bot = bot as MyAgentBot;
        }

        public MyAiTargetEnum TargetType => m_currentTarget;
        public MyEntity TargetEntity => m_targetEntity;
        public Vector3D TargetPosition => m_targetEntity?.PositionComp.GetPosition() ?? m_targetPosition;
        protected MyGridDataComponent GridData => m_targetEntity?.Components.Get<MyGridDataComponent>();

        public bool HasTarget() => m_currentTarget != MyAiTargetEnum.NONE;

        public bool IsTargetGridOrBlock(MyAiTargetEnum type) => type == MyAiTargetEnum.GRID || type == MyAiTargetEnum.BLOCK;

        public void UnsetTarget()
        {
            m_currentTarget = MyAiTargetEnum.NONE;
            m_targetEntity = null;
        }

        public void SetTargetEntity(MyEntity entity)
        {
            m_targetEntity = entity;
            m_currentTarget = entity == null ? MyAiTargetEnum.NONE : MyAiTargetEnum.ENTITY;
        }

        public void SetTargetPosition(Vector3D position)
        {
            m_targetEntity = null;
            m_targetPosition = position;
            m_currentTarget = MyAiTargetEnum.VOXEL;
        }

        public void GotoTarget()
        {
            if (HasTarget())
                m_bot?.Navigation.Goto(TargetPosition, 0f, m_targetEntity);
        }

        public void AimAtTarget()
        {
            if (HasTarget())
                m_bot?.Navigation.AimAt(m_targetEntity, TargetPosition);
        }

        public void GetTargetPosition(Vector3D startingPosition, out Vector3D targetPosition, out float radius)
        {
            targetPosition = TargetPosition;
            // startingPosition is ignored and the radius is always 0 in this stub.
            radius = 0f;
        }

        /// <summary>
        /// Nothing here ever adds to m_unreachableEntities, so every non-null entity counts as
        /// reachable.
        /// </summary>
        public bool IsEntityReachable(MyEntity entity) => entity != null && !m_unreachableEntities.ContainsKey(entity);

        public virtual void Update() { }
        /// <summary>
        /// Always false in this stub, so no remembered target is ever accepted, where the engine
        /// checks that the remembered entity, block or voxel is still there.
        /// </summary>
        public virtual bool IsMemoryTargetValid(MyBBMemoryTarget targetMemory) => false;
        public virtual bool IsTargetValid() => HasTarget();

        public virtual bool GetRandomDirectedPosition(Vector3D initPosition, Vector3D direction, out Vector3D outPosition)
        {
            // This stub never finds a position: it hands back the starting point unchanged and
            // returns false.
            outPosition = initPosition;
            return false;
        }

        public virtual void DebugDraw() { }
        public virtual void DrawLineToTarget(Vector3D from) { }
    }

    public abstract class MyBotFactoryBase
    {
        public abstract int MaximumBots { get; }
    }

    public class MyBotCollection
    {
        private readonly Dictionary<MyEntity, IMyEntityBot> m_bots = new Dictionary<MyEntity, IMyEntityBot>();

        public void AddBot(IMyEntityBot bot) => m_bots[bot.BotEntity] = bot;

        public void RemoveBot(MyEntity entity) => m_bots.Remove(entity);

        public bool IsBot(MyEntity entity) => entity != null && m_bots.ContainsKey(entity);

        public T GetBotFromEntity<T>(MyEntity entity) where T : class, IMyEntityBot
        {
            if (entity == null)
                return null;
            m_bots.TryGetValue(entity, out var bot);
            return bot as T;
        }
    }

    [MySessionComponent(AlwaysOn = true)]
    public class MyAIComponent : MySessionComponent
    {
        public static MyAIComponent Static { get; private set; }

        public MyAIComponent()
        {
            Static = this;
        }

        public readonly MyBotCollection Bots = new MyBotCollection();

        public event Action<MyEntity, MyAgentDefinition> BotCreatedEvent;

        public void AddBot(MyAgentBot bot)
        {
            Bots.AddBot(bot);
            BotCreatedEvent?.Invoke(bot.AgentEntity, bot.AgentDefinition);
        }

        /// <summary>
        /// Draws nothing in this stub.
        /// </summary>
        public void DebugDrawBots()
        {
        }
    }
}
