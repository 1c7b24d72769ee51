/*
 * Marks an entity as a named wonder with a texture and registers it with the wonder tracker of the
 * nearest planet while it is in the scene. Name and texture come from the definition on Init, are
 * saved and restored through the object builder, and can be changed at runtime. A runtime change
 * is sent as a request that reaches the server and is broadcast, raising OnTypeChanged wherever it
 * runs. The entity's render is hidden on scene entry unless the definition disables that.
 */
using Medieval.Definitions.Features;
using Medieval.Entities.Components.Planet.Wonders;
using Medieval.ObjectBuilders.Components.Features;
using Sandbox.Definitions;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Replication;
using System;
using VRage.Audio;
using VRage.Components;
using VRage.Components.Entity.Camera;
using VRage.Components.Session;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Common;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.GameServices;
using VRage.Library.Collections;
using VRage.Network;
using VRage.Systems;
using VRage.Utils;
using VRageMath;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace Medieval.Entities.Components.Features
{
    [MyComponent(typeof(MyObjectBuilder_WonderMarkerComponent))]
    [ReplicatedComponent]
    public class MyWonderMarkerComponent : MyEntityComponent, IMyEventOwner, IMyEventProxy
    {
        /// <summary>
        /// Defaults to true, so the entity is hidden when Init gets no wonder marker definition.
        /// </summary>
        private bool m_hideEntity = true;
        public MyStringHash Name { get; private set; }
        public MyStringHash Texture { get; private set; }

        public event Action<MyWonderMarkerComponent, MyStringHash, MyStringHash> OnTypeChanged;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            MyWonderMarkerComponentDefinition wonderMarkerDefinition = definition as MyWonderMarkerComponentDefinition;
            if (wonderMarkerDefinition != null)
            {
                Name = wonderMarkerDefinition.WonderName;
                Texture = wonderMarkerDefinition.Texture;
                m_hideEntity = wonderMarkerDefinition.HideEntity;
            }
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            MyObjectBuilder_WonderMarkerComponent component = base.Serialize(copy) as MyObjectBuilder_WonderMarkerComponent;
            // Hashes are stored as their strings and rehashed with GetOrCompute on Deserialize.
            component.Name = Name.String;
            component.Texture = Texture.String;
            return component;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            MyObjectBuilder_WonderMarkerComponent wonderMarkerBuilder = builder as MyObjectBuilder_WonderMarkerComponent;
            // Loaded values replace whatever Init took from the definition.
            Name = MyStringHash.GetOrCompute(wonderMarkerBuilder.Name);
            Texture = MyStringHash.GetOrCompute(wonderMarkerBuilder.Texture);
            base.Deserialize(wonderMarkerBuilder);
        }

        public void SetNameAndTextureRequest(string name, string texture)
        {
            // Goes through the multiplayer layer rather than setting values locally. The Server
            // and Broadcast attributes on the target make the server run it and relay it to
            // clients.
            MyMultiplayer.RaiseEvent<MyWonderMarkerComponent, string, string>(this, x => x.SetNameAndTexture_Boradcast, name, texture, new EndpointId());
        }

        [Event(null, 68)]
        [Reliable]
        [Broadcast]
        [Server]
        public void SetNameAndTexture_Boradcast(string name, string texture)
        {
            Name = MyStringHash.GetOrCompute(name);
            Texture = MyStringHash.GetOrCompute(texture);

            if (OnTypeChanged != null)
                OnTypeChanged(this, Name, Texture);
        }

        /// <summary>
        /// Always saved, so a runtime-changed name and texture persist.
        /// </summary>
        public override bool IsSerialized { get { return true; } }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            if (m_hideEntity)
                Entity.Render.Visible = false;

            // The wonder joins the tracker of whichever planet is nearest at scene entry. If that
            // planet has no tracker, nothing is registered.
            MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(Entity.GetPosition());

            if(planet != null)
            {
                var comp = planet.Components.Get<MyPlanetWonderTrackerComponent>();
                comp?.AddWonder(this);
            }
        }

        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();
            
            // Removal looks up the nearest planet again from the current position, the same way as
            // on entry.
            MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(Entity.GetPosition());

            if (planet != null)
            {
                var comp = planet.Components.Get<MyPlanetWonderTrackerComponent>();
                comp?.RemoveWonder(this);
            }
        }
    }
}
