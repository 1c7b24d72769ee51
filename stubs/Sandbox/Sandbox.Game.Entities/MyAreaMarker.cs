// Stand-in for the engine's Sandbox.Game.Entities: the area marker entity, which keeps its definition and place; its use actions and HUD marker are plain.
using Sandbox.Definitions;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.ObjectBuilders;

namespace Sandbox.Game.Entities
{
    public class MyAreaMarker : MyEntity
    {
        protected MyAreaMarkerDefinition m_definition;

        public MyAreaMarker()
        {
        }

        public MyAreaMarker(MyPositionAndOrientation positionAndOrientation, MyAreaMarkerDefinition definition)
        {
            m_definition = definition;
            WorldMatrix = positionAndOrientation.GetMatrix();
        }

        public virtual UseActionEnum SupportedActions => UseActionEnum.None;

        public virtual void Init(MyObjectBuilder_EntityBase objectBuilder)
        {
            m_definition ??= MyDefinitionManager.Get<MyAreaMarkerDefinition>(new MyDefinitionId(typeof(MyObjectBuilder_AreaMarkerDefinition), objectBuilder.SubtypeName));
        }

        protected void InitDummy()
        {
        }

        public virtual void AddHudMarker()
        {
        }

        public virtual void Use(UseActionEnum actionEnum, MyEntity user)
        {
        }

        public virtual MyActionDescription GetActionInfo(UseActionEnum actionEnum) => new MyActionDescription();

        public virtual UseActionEnum GetPrimaryAction() => UseActionEnum.None;

        public virtual UseActionEnum GetContinuousAction() => UseActionEnum.None;
    }
}
