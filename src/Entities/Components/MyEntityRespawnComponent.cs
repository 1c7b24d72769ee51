/*
 * Exposes a single respawn location per entity to the session's medieval respawn component. The
 * location is created on the first scene add unless one was deserialized. It lives in a
 * one-element array that also serves as the Locations collection, and its bounds follow the
 * entity's position and size. Destruction events from the definition, received through the
 * component event bus, mark the component as destroyed and remove its locations. On scene removal
 * a destroyed component's locations are removed while an intact one is persisted; in both cases
 * the component is unregistered.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ObjectBuilders.Components;
using VRage.Components;
using VRage.Factory;
using VRage.Game.Components;
using VRage.Game.Entity.EntityComponents;
using VRage.ModAPI;
using VRage.ObjectBuilders;
using VRage.Utils;
using Medieval.ObjectBuilders.Components;
using VRage.Components.Entity;
using VRage.Components.Physics;
using VRage.Engine;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Models;
using VRage.Session;
using VRageMath;
using Medieval.Definitions.Components.Respawn;
using Medieval.Definitions.Components;
using VRage.Game.Components.Session;
using VRage.Logging;
using VRage.Profiler;
using VRage.Scene;
using VRageRender.Import;
using Medieval.GameSystems;
using Medieval.Players;
using VRage.Collections;
using VRage.Game;

namespace Medieval.Entities.Components
{
    [MyDependency(typeof(MyComponentEventBus), Critical = true)]
    [MyComponent(typeof(MyObjectBuilder_EntityRespawnComponent))]
    public abstract class MyEntityRespawnComponent<TRespawn> : MyEntityComponent, IMyRespawnProvider, IMyObjectContainer<ulong, MyRespawnLocation>
        where TRespawn : MySingleRespawnLocation, new()
    {
        /// <summary>
        /// Chooses between persisting and removing the locations in OnRemovedFromScene.
        /// </summary>
        private bool m_destroyed = false;
        public TRespawn Location
        {
            get { return m_respawn[0]; }
            private set { m_respawn[0] = value; }
        }
        /// <summary>
        /// A single slot; Location reads and writes index 0, and Locations exposes the array
        /// itself.
        /// </summary>
        private readonly TRespawn[] m_respawn = new TRespawn[1];
        [Automatic]
        private readonly MyComponentEventBus m_eventBus = default(MyComponentEventBus);
        private MyEntityRespawnComponentDefinition m_definition;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = (MyEntityRespawnComponentDefinition)definition;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            bool success = false;
            if (m_definition != null)
            {
                foreach (var evt in m_definition.DestructionEvents)
                {
                    // success becomes true if any destruction listener is added. Without a
                    // definition, or with no listener added, the component is treated as destroyed
                    // from the start, so its locations are never persisted.
                    success |= m_eventBus.TryAddListener(evt, OnDestroyed);
                }
            }
            if (!success)
            {
                m_destroyed = true;
            }
            
            Entity.PositionComp.OnPositionChanged += Position_Changed;
            Entity.PositionComp.Resized += Position_Changed;
        }

        protected virtual void OnDestroyed(string evt)
        {
            var respawn = MySession.Static.Components.Get<MyMedievalRespawnComponent>();
            if (respawn != null)
            {
                respawn.DestroyComponentLocations<MyEntityRespawnComponent<TRespawn>>(this);
            }
            m_destroyed = true;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            var respawn = MySession.Static.Components.Get<MyMedievalRespawnComponent>();
            if (respawn != null)
            {
                respawn.RegisterComponent(this);
            }

            // A location restored by Deserialize is kept as it is; a new one is created only when
            // none exists.
            if (Location == null)
            {
                Location = CreateRespawn();
            }
        }

        public override void OnRemovedFromScene()
        {
            var respawn = MySession.Static.Components.Get<MyMedievalRespawnComponent>();
            if (respawn != null)
            {
                if (!m_destroyed)
                {
                    respawn.PersistComponent(this);
                }
                else
                {
                    respawn.DestroyComponentLocations<MyEntityRespawnComponent<TRespawn>>(this);
                }
                respawn.UnRegisterComponent(this);
            }

            base.OnRemovedFromScene();
        }

        private void Position_Changed(MyPositionComponentBase obj)
        {
            if (Location != null)
            {
                Location.UpdateEntityBounds(Entity);
            }
        }

        public override bool IsSerialized => true;

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_EntityRespawnComponent)base.Serialize(copy);
            // A missing location is serialized as null, and Deserialize then leaves Location
            // unset.
            builder.Location = Location?.Serialize();
            return builder;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            var respawnBuilder = (MyObjectBuilder_EntityRespawnComponent)builder;
            if (respawnBuilder.Location != null)
            {
                // The factory result is cast, so the serialized location must deserialize to
                // TRespawn.
                Location = (TRespawn)MyRespawnLocation.Factory.CreateAndDeserialize(respawnBuilder.Location);
            }
        }

        public virtual string GetDisplayNameText()
        {
            return Entity.DisplayNameText;
        }

        /// <summary>
        /// Only key 0 maps to a location, and it returns true even when Location is still null.
        /// </summary>
        public bool TryGetObject(ulong key, out MyRespawnLocation instance)
        {
            if (key == 0)
            {
                instance = Location;
                return true;
            }

            instance = null;
            return false;
        }

        public ICollection<MyRespawnLocation> Locations => m_respawn;

        private TRespawn CreateRespawn()
        {
            var respawn = new TRespawn();
            InitLocation(respawn);
            return respawn;
        }

        /// <summary>
        /// The camera dummy's matrix is normalized before it becomes the location's camera
        /// transform. If the model lacks that dummy, an error is logged and no camera transform is
        /// set.
        /// </summary>
        protected virtual void InitLocation(TRespawn location)
        {
            location.Init(GetDisplayNameText(), Entity);
            if (m_definition != null && !string.IsNullOrWhiteSpace(m_definition.CameraDummy))
            {
                var model = Entity.Model;
                if (model != null)
                {
                    MyModelDummy dummy;
                    if (model.TryGetDummy(m_definition.CameraDummy, out dummy))
                    {
                        var matrix = Matrix.Normalize(dummy.Matrix);
                        var transform = new MyTransform(ref matrix);
                        location.SetCameraTransform(transform);
                    }
                    else
                    {
                        this.GetLogger().Error($"Model {model} does not contain a dummy named '{m_definition.CameraDummy}'");
                    }
                }
            }
        }
    }
}
