/*
 * Schedules and drives decay for the entities this component is attached to, through the shared
 * MyDecaySystem.Static. The component registers with the system while it is enabled and its entity
 * has physics and is in the scene. It rechecks this on container, scene, physics and Enabled
 * changes. The system calls Update to get the delay until the next check, or DECAY_REQUEST to
 * begin decay. From then on it calls DecayUpdate, which runs StartDecay once, then Decay steps
 * until done, then EndDecay, which raises OnEntityDecayed.
 */
using ObjectBuilders.Components;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions;
using Sandbox.Game.Multiplayer;
using VRage.Components.Physics;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;

namespace Medieval.GameSystems.DecaySystem
{
  [MyDefinitionRequired(typeof(MyDecayComponentDefinitionBase)), MyComponent(typeof(MyObjectBuilder_DecayComponentBase))]
  public abstract class MyDecayComponentBase : MyEntityComponent
  {
    protected MyDecayComponentDefinitionBase m_definition;
    private bool m_isDecaying;
    private bool m_isEnabled = true;
    private bool m_isRegistered;

    /// <summary>
    /// Absolute time on the system's millisecond LocalTime clock when the component is next due;
    /// the system keeps its scheduled list sorted by this value.
    /// </summary>
    public int DecayTime { get; set; }

    /// <summary>
    /// Returned by Update to ask for decay to start now instead of a new delay; the system also
    /// substitutes it when the component's definition type is over its limit.
    /// </summary>
    public static readonly int DECAY_REQUEST = -1;

    public event EntityDecayedDelegate OnEntityDecayed;

    public override string DebugName
    {
      get { return "Decay"; }
    }

    public bool Decaying
    {
      get { return m_isDecaying; }
    }

    protected virtual bool ShouldBeRegistered
    {
      get
      {
        // CheckRegistration compares this with m_isRegistered, so an override changes when the
        // component joins or leaves the system.
        return (m_isEnabled && Entity != null && Entity.Physics != null && Entity.InScene);
      }
    }


    public bool Enabled
    {
      get { return m_isEnabled; }
      protected set
      {
        // Returning early keeps an unchanged value from triggering a registration check.
        if (value == m_isEnabled) return;
        m_isEnabled = value;
        CheckRegistration();
      }
    }


    public MyDecayComponentDefinitionBase DefinitionBase { get { return m_definition; } }

    public override void Init(MyEntityComponentDefinition definition)
    {
      base.Init(definition);
      m_definition = (definition as MyDecayComponentDefinitionBase);
    }

    public enum DecayState { DECAY_IN_PROGRESS = 0, DECAY_DONE = 1 };
    /// <summary>
    /// The flag is set before StartDecay, so Decaying already reads true inside it. The first call
    /// also runs a Decay step, so if Decay reports done at once, StartDecay, Decay and EndDecay all
    /// run in one call.
    /// </summary>
    public DecayState DecayUpdate()
    {
      if (!m_isDecaying)
      {
        m_isDecaying = true;
        StartDecay();
      }

      if (Decay() == DecayState.DECAY_DONE)
      {
        EndDecay();
        return DecayState.DECAY_DONE;
      }

      return DecayState.DECAY_IN_PROGRESS;
    }

    public abstract int Update();
    protected abstract DecayState Decay();

    protected virtual void StartDecay()
    {
    }

    protected virtual void EndDecay()
    {
      if(OnEntityDecayed != null)
        OnEntityDecayed(this);
    }

    public delegate void EntityDecayedDelegate(MyDecayComponentBase decayComponent);


    public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
    {
      var ob = base.Serialize() as MyObjectBuilder_DecayComponentBase;

      ob.Enabled = Enabled;
      ob.Decaying = Decaying;
      // Saved relative to the current clock: DecayTime 5000 at LocalTime 3000 saves 2000, and
      // Deserialize at LocalTime 0 restores DecayTime 2000.
      ob.TimeToUpdate = DecayTime - MyDecaySystem.Static.LocalTime;

      return ob;
    }

    public override void Deserialize(MyObjectBuilder_EntityComponent builder)
    {
      base.Deserialize(builder);

      var ob = (builder as MyObjectBuilder_DecayComponentBase);

      m_isEnabled = ob.Enabled;
      m_isDecaying = ob.Decaying;

      DecayTime = MyDecaySystem.Static.LocalTime + ob.TimeToUpdate;
    }


    public override void OnAddedToContainer()
    {
      base.OnAddedToContainer();

      // A component without its definition removes itself; the return skips the physics
      // subscription and registration.
      if(m_definition == null)
      {
        Container.Remove(this);
        return;
      }

      // The physics-change subscription is made only on the server or for non-replicated entities,
      // matching the unsubscribe condition on removal.
      if (((Sync.IsServer || !MyMultiplayer.ReplicationLayer.IsReplicated(Entity))))
      {
        if (Container.Entity.Physics != null)
          Container.Entity.Physics.OnPhysicsChanged += Entity_OnPhysicsChanged;
      }

      CheckRegistration();
    }

    public override void OnBeforeRemovedFromContainer()
    {
      base.OnBeforeRemovedFromContainer();

      if ((Sync.IsServer || !MyMultiplayer.ReplicationLayer.IsReplicated(Entity)))
      {
        if (Container.Entity.Physics != null)
          Container.Entity.Physics.OnPhysicsChanged -= Entity_OnPhysicsChanged;
      }

      // Leaves no reference to this component in the system after it leaves its container.
      if (m_isRegistered)
        UnregisterFromSystem();
    }

    /// <summary>
    /// Called when all components are added and the object is added to the scene.
    /// </summary>
    public override void OnAddedToScene()
    {
      base.OnAddedToScene();

      CheckRegistration();
    }

    /// <summary>
    /// Called when object is removed from scene.
    /// </summary>
    public override void OnRemovedFromScene()
    {
      base.OnRemovedFromScene();

      CheckRegistration();
    }

    private void Entity_OnPhysicsChanged(MyPhysicsComponentBase obj)
    {
      CheckRegistration();
    }

    private void CheckRegistration()
    {
      if (m_isRegistered && !ShouldBeRegistered)
        this.UnregisterFromSystem();
      else if (!m_isRegistered && ShouldBeRegistered)
        RegisterToSystem();
    }

    private void RegisterToSystem()
    {
      // Clearing Decaying first makes RegisterComponent take the scheduled path and count the
      // component toward its type's limit.
      Reset();
      MyDecaySystem.Static.RegisterComponent(this);
      m_isRegistered = true;
    }

    private void UnregisterFromSystem()
    {
      MyDecaySystem.Static.UnregisterComponent(this);
      m_isRegistered = false;
    }


    public void Reset()
    {
      m_isDecaying = false;
      ResetInternal();
    }

    protected virtual void ResetInternal() { }
  }
}
