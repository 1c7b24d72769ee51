// Stand-in for the engine's Sandbox.Game.Components: MyUseObjectsComponent, which makes a use object for each model dummy whose name a [MyUseObject] class claims (the entity's model's, when it enters the scene).
using System.Collections.Generic;
using VRage.Game.Components;
using VRage.Game.Entity.UseObject;
using VRageRender.Import;

namespace Sandbox.Game.Components
{
    public class MyObjectBuilder_UseObjectsComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_UseObjectsComponent))]
    public class MyUseObjectsComponent : MyUseObjectsComponentBase
    {
        private uint m_nextKey;

        public int UseObjectId { get; private set; }
        public int UseObjectLevels { get; private set; }

        public void SetUseObjectIDs(int id, int levels)
        {
            UseObjectId = id;
            UseObjectLevels = levels;
        }

        // The use objects of the entity's model, made when it enters the scene.
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if (m_nextKey == 0 && Entity.Model != null)
                CreateUseObjects(Entity.Model.Dummies.Values);
        }

        public IMyUseObject CreateUseObjects(IEnumerable<MyModelDummy> dummies)
        {
            IMyUseObject last = null;
            foreach (var dummy in dummies)
            {
                var key = m_nextKey++;
                var useObject = MyUseObjectFactory.CreateUseObject(dummy.Name, Entity, dummy, key);
                if (useObject == null)
                    continue;
                AddUseObject(dummy.Name, useObject, key);
                last = useObject;
            }
            return last;
        }
    }
}
