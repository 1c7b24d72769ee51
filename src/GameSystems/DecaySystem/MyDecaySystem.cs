/*
 * Schedules decay for registered MyDecayComponentBase instances and steps the ones that are
 * decaying. It keeps a millisecond local clock that starts at zero in BeforeStart and is advanced
 * each frame from the session's elapsed game time. Components move from a list sorted by
 * DecayTime, to a list of decaying components stepped every frame, to a set of finished ones.
 * Per-type limits in MyDecayLimits force early decay when a definition has too many scheduled
 * components. Protected entity IDs, saved with the session, are kept out of the system. Elevated
 * users can force decay of a whole type through a broadcast network event.
 */
using ObjectBuilders.Components;
using ObjectBuilders.Components.Decay;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Game.Components;
using VRage.Network;
using VRage.Components.Entity.CubeGrid;
using VRage.Utils;
using VRage.Collections;
using VRage.ObjectBuilder;
using VRage.Game;
using VRage.ObjectBuilders;
using Sandbox.Game.SessionComponents;
using VRageMath;
using VRageRender;
using VRage.Profiler;
using Medieval.ObjectBuilders.Components;

namespace Medieval.GameSystems.DecaySystem
{
  [StaticEventOwner]
  [MySessionComponentDescriptor(MyUpdateOrder.BeforeSimulation, 500, typeof(MyObjectBuilder_DecaySystem))]
  public class MyDecaySystem : MySessionComponentBase
  {
    private const bool CONSISTENCY_CHECKING_ENABLED = true;
    /// <summary>
    /// Set by the constructor and cleared in UnloadData; components and GetLocalTime reach the
    /// system through it.
    /// </summary>
    public static MyDecaySystem Static;

    /// <summary>
    /// Session elapsed game time, in milliseconds, at the previous update; the difference to the
    /// current value advances m_localTime.
    /// </summary>
    private int m_lastUpdateMs;
    /// <summary>
    /// Milliseconds since BeforeStart; every DecayTime is compared against this clock.
    /// </summary>
    private int m_localTime;

    /// <summary>
    /// Sorted ascending by DecayTime. Only entries in this list are counted in m_decayLimits.
    /// </summary>
    private MySinglyLinkedList<MyDecayComponentBase> m_scheduledDecays;
    /// <summary>
    /// Each entry gets one DecayUpdate per frame until it reports done.
    /// </summary>
    private MySinglyLinkedList<MyDecayComponentBase> m_decayingComponents;
    /// <summary>
    /// Components whose decay finished; a set lets UnregisterComponent find them without scanning.
    /// </summary>
    private HashSet<MyDecayComponentBase> m_waitingComponents;
    private MyDecayLimits m_decayLimits;//used for changing the priority of decay updates

    //List of all entities which are not eligible for decaying.
    private HashSet<long> m_protectedEntityIDs = new HashSet<long>();

    private List<MyGridDataComponent> m_abandonedGrids = new List<MyGridDataComponent>();


    public int LocalTime { get { return m_localTime; } }

    public static int GetLocalTime()
    {
      // Returns 0 when no system exists, before construction or after UnloadData.
      if (Static == null)
        return 0;
      return Static.LocalTime;
    }

    public MyDecaySystem()
    {
      m_scheduledDecays = new MySinglyLinkedList<MyDecayComponentBase>();
      m_decayingComponents = new MySinglyLinkedList<MyDecayComponentBase>();
      m_waitingComponents = new HashSet<MyDecayComponentBase>();

      Static = this;
    }

    public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
    {
      base.Init(sessionComponent);

      var builder = sessionComponent as MyObjectBuilder_DecaySystem;
      foreach (MyObjectBuilder_DecaySystem.ProtectedEntity protectedEntity in builder.ProtectedEntities)
      {
        m_protectedEntityIDs.Add(protectedEntity.EntityId);
      }
    }

    public override MyObjectBuilder_SessionComponent GetObjectBuilder()
    {
      var ob = base.GetObjectBuilder();

      var obDecay = ob as MyObjectBuilder_DecaySystem;
      obDecay.ProtectedEntities = new List<MyObjectBuilder_DecaySystem.ProtectedEntity>();
      foreach (long entityID in m_protectedEntityIDs)
      {
        obDecay.ProtectedEntities.Add(new MyObjectBuilder_DecaySystem.ProtectedEntity(entityID));
      }

      return ob;
    }

    public override void InitFromDefinition(VRage.Game.Components.Session.MySessionComponentDefinition definition)
    {
      base.InitFromDefinition(definition);

      var decaySystemDefinition = definition as Definitions.GameSystems.MyDecaySystemDefinition;

      // Per-definition limits come from the system definition; the default fracture piece type is
      // then overridden from the session's MaxActiveFracturePieces, truncated to short.
      m_decayLimits = new MyDecayLimits(decaySystemDefinition.MaxDecayComponentsOfType);

      MyObjectBuilderType ob = new MyObjectBuilderType(typeof(global::ObjectBuilders.Components.Decay.MyObjectBuilder_FracturePieceDecayComponent));
      MyDefinitionId id = new MyDefinitionId(ob, "Default");
      SetMaxLimit(id, (short)((Sandbox.Game.World.MySession.Static.Settings as Medieval.ObjectBuilders.MyObjectBuilder_MedievalSessionSettings).MaxActiveFracturePieces));
    }

    public override void BeforeStart()
    {
      base.BeforeStart();

      // Ticks are 100 ns units, so dividing by 10000 yields milliseconds; the local clock restarts
      // at zero.
      m_lastUpdateMs = (int)(Sandbox.Game.World.MySession.Static.ElapsedGameTime.Ticks / 10000);
      m_localTime = 0;
    }

    protected override void UnloadData()
    {
      Static = null;
    }



    public void RegisterComponent(MyDecayComponentBase component)
    {
      System.Diagnostics.Debug.Assert(component != null);

      // The same client-side skip in UnregisterComponent keeps registration and unregistration
      // symmetric.
      if (!Sync.IsServer && component.DefinitionBase.DisableOnClient)
        return;

      if (IsEntityProtected(component.Entity.EntityId))
        return;

      // Components that are already decaying skip scheduling and are not counted against limits.
      if (component.Decaying)
      {
        m_decayingComponents.Add(component);
        return;
      }

      bool isAdded = false;
      // Inserts before the first entry with an equal or later time, keeping the order: with times
      // [100, 300, 300], a new 300 lands before the first 300.
      using (var enumerator = m_scheduledDecays.GetEnumerator())
        while(enumerator.MoveNext())
        {
          if (enumerator.Current.DecayTime >= component.DecayTime)
          {
            enumerator.InsertBeforeCurrent(component);
            isAdded = true;
            break;
          }
        }

      if (!isAdded)
        m_scheduledDecays.Add(component);

      // Decreased again when the entry leaves the scheduled list through UnregisterComponent or
      // HandleDecayRequest.
      m_decayLimits.IncreaseCount(component.DefinitionBase.Id);
    }


    public void UnregisterComponent(MyDecayComponentBase component)
    {
      System.Diagnostics.Debug.Assert(component != null);

      if (!Sync.IsServer && component.DefinitionBase.DisableOnClient)
        return;

      if (IsEntityProtected(component.Entity.EntityId))
        return;

      if (component.Decaying)
      {
        // A decaying component is either in the finished set or in the decaying list; the set is
        // checked first, so a list scan is only needed otherwise.
        if (!m_waitingComponents.Remove(component))
        {
          using (var enumerator = m_decayingComponents.GetEnumerator())
          {
            while (enumerator.MoveNext())
            {
              if (enumerator.Current == component)
              {
                enumerator.RemoveCurrent();
                break;
              }
            }
          }
        }
      }
      else
      {
        using (var enumerator = m_scheduledDecays.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            if (enumerator.Current == component)
            {
              enumerator.RemoveCurrent();
              m_decayLimits.DecreaseCount(component.DefinitionBase.Id);
              break;
            }
          }
        }
      }
    }

    public override void UpdateBeforeSimulation()
    {
      base.UpdateBeforeSimulation();

      ProfilerShort.Begin("DebugDraw");
      DebugDraw();

      //Update decaying components
      ProfilerShort.BeginNextBlock("Decaying components");
      // The loop never calls MoveNext after RemoveCurrent, so it relies on removal leaving the
      // enumerator on the next element.
      var decayingComponents = m_decayingComponents.GetEnumerator();
      decayingComponents.MoveNext();
      while (decayingComponents.HasCurrent)
      {
        var decayComp = decayingComponents.Current;
        if (decayComp.DecayUpdate() == MyDecayComponentBase.DecayState.DECAY_DONE)
        {
          decayingComponents.RemoveCurrent();
          m_waitingComponents.Add(decayComp);
        }
        else
        {
          decayingComponents.MoveNext();
        }
      }
      decayingComponents.Dispose();

      //Update registered components
      int currentTime = (int)(Sandbox.Game.World.MySession.Static.ElapsedGameTime.Ticks / 10000);
      // Both values are milliseconds of game time, so the local clock advances by exactly the game
      // time elapsed since the last frame.
      int timeDelta = currentTime - m_lastUpdateMs;
      m_localTime += timeDelta;

      ProfilerShort.BeginNextBlock("Registered components");
      var decayEnumerator = m_scheduledDecays.GetEnumerator();
      decayEnumerator.MoveNext();
      while (decayEnumerator.HasCurrent)
      {
        var decayComp = decayEnumerator.Current;
        // The list is sorted, so the first entry that is not yet due ends the scan, unless a type
        // is over its limit. Then the scan continues so over-limit entries can be forced into
        // decay.
        if(decayComp.DecayTime > m_localTime && !m_decayLimits.IsAnyOverLimit)
          break;

        int timeToNextUpdate = decayComp.Update();

        // Forces decay on over-limit types; each forced entry lowers its count through
        // HandleDecayRequest, so the overflow drains.
        if (m_decayLimits.IsOverLimit(decayComp.DefinitionBase.Id))
          timeToNextUpdate = MyDecayComponentBase.DECAY_REQUEST;

        if (timeToNextUpdate == MyDecayComponentBase.DECAY_REQUEST)
        {
          HandleDecayRequest(decayComp, ref decayEnumerator);
        }
        else
        {
          int newDecayTime = decayComp.DecayTime + timeToNextUpdate;
          // Keeps the entry from being due again this frame: DecayTime 1000 with delay 200 at
          // local time 1500 gives 1200, which becomes 1501.
          if (newDecayTime <= m_localTime)
            newDecayTime = m_localTime + 1;

          decayComp.DecayTime = newDecayTime;

          // Searches from the entry after the current one for the first later-or-equal time and
          // inserts there, keeping the list sorted. RemoveCurrent then drops the old position and
          // moves the main enumerator on.
          var it = decayEnumerator;
          it.MoveNext();
          while (it.HasCurrent && it.Current.DecayTime < newDecayTime)
            it.MoveNext();

          it.InsertBeforeCurrent(decayComp);
          it.Dispose();
          decayEnumerator.RemoveCurrent();
        }
      }
      decayEnumerator.Dispose();
      ProfilerShort.End();

      // Leaves m_lastUpdateMs equal to currentTime for the next frame's delta.
      m_lastUpdateMs += timeDelta;
    }

    /// <summary>
    /// Runs the first DecayUpdate immediately, so StartDecay and one Decay step happen now. The
    /// entry then leaves the scheduled list and its type's count and goes to the decaying list, or
    /// straight to the finished set if already done.
    /// </summary>
    private void HandleDecayRequest(MyDecayComponentBase decayComp, ref MySinglyLinkedList<MyDecayComponentBase>.Enumerator enumerator)
    {
      var state = decayComp.DecayUpdate();
      enumerator.RemoveCurrent();
      m_decayLimits.DecreaseCount(decayComp.DefinitionBase.Id);

      if (state == MyDecayComponentBase.DecayState.DECAY_IN_PROGRESS)
      {
        m_decayingComponents.Add(decayComp);
      }
      else
      {
        m_waitingComponents.Add(decayComp);
      }
    }

    /// <summary>
    /// The Conditional attribute strips calls to these membership and ordering checks from builds
    /// without DEBUG.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private void CheckNotRegistered(MyDecayComponentBase component)
    {
      foreach (MyDecayComponentBase compInSect in m_scheduledDecays)
      {
        System.Diagnostics.Debug.Assert(compInSect != component, "Component is still registered in the system!");
      }

      foreach (MyDecayComponentBase compDecaying in m_decayingComponents)
      {
        System.Diagnostics.Debug.Assert(compDecaying != component, "Component is still registered in the system!");
      }
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private void CheckRegistered(MyDecayComponentBase component)
    {
      bool isFound = m_waitingComponents.Contains(component);
      if (!isFound)
      {
        foreach (MyDecayComponentBase compInSect in m_scheduledDecays)
        {
          if (compInSect == component)
          {
            isFound = true;
            break;
          }
        }
      }

      if (!isFound)
      {
        foreach (MyDecayComponentBase compDecaying in m_decayingComponents)
        {
          if (compDecaying == component)
          {
            isFound = true;
            break;
          }
        }
      }
      System.Diagnostics.Debug.Assert(isFound, "Component is not registered in the system!");
    }

    [System.Diagnostics.Conditional("DEBUG")]
    private void CheckConsistency()
    {
      // Also asserts that scheduled entries ascend by DecayTime and that every entry in the
      // decaying list reports Decaying.
      System.Diagnostics.Debug.Assert(m_lastUpdateMs == m_localTime, "Consistency check failed! Last update has to be same as time.");
      int lastRegisterTime = int.MinValue;
      foreach (MyDecayComponentBase compInSect in m_scheduledDecays)
      {
        System.Diagnostics.Debug.Assert(compInSect.DecayTime >= lastRegisterTime);
        lastRegisterTime = compInSect.DecayTime;
      }

      foreach (MyDecayComponentBase compDecaying in m_decayingComponents)
      {
        System.Diagnostics.Debug.Assert(compDecaying.Decaying);
      }
    }

    private void DebugDraw()
    {
      if (!(MyDebugDrawSettings.ENABLE_DEBUG_DRAW && MyDebugDrawSettings.DEBUG_DRAW_DECAY))
        return;

      foreach (MyDecayComponentBase compInSect in m_scheduledDecays)
      {
        var color = compInSect.Enabled ? Color.Yellow : Color.Red;
        // Whole seconds until due, negative when overdue: 2500 ms left shows 2.
        int timeS = (compInSect.DecayTime - m_localTime) / 1000;
        MyRenderProxy.DebugDrawText3D(compInSect.Entity.PositionComp.WorldAABB.Center, string.Format("{0} decay in: {1}", compInSect.Entity.DisplayName, timeS), color, 0.8f, false);
      }

      foreach (MyDecayComponentBase compDecaying in m_decayingComponents)
      {
        MyRenderProxy.DebugDrawText3D(compDecaying.Entity.PositionComp.WorldAABB.Center, string.Format("Decaying {0}", compDecaying.Entity.DisplayName), Color.Lime, 0.8f, false);
      }
    }

    public void SetMaxLimit(MyDefinitionId typeDef, short maxLimit)
    {
      m_decayLimits.SetMaxLimit(typeDef, maxLimit);
    }

    //If you put outside code here, at least use stateless function.
    public void DecayEntitiesOfType(MyDefinitionId typeDef)
    {
      // Raised as a static network event, so the type is sent as a SerializableDefinitionId.
      MyMultiplayer.RaiseStaticEvent(s => DecayEntitiesOfType_Broadcast,
        (SerializableDefinitionId)typeDef);
    }

    [Event, Reliable, Broadcast, Server]
    public static void DecayEntitiesOfType_Broadcast(SerializableDefinitionId typeDef)
    {
      // A locally invoked event has no sender, so the local user's id is used.
      ulong senderId = VRage.Network.MyEventContext.Current.IsLocallyInvoked ? Sync.MyId : VRage.Network.MyEventContext.Current.Sender.Value;
      // The server rejects requests from users that are not elevated before anything decays.
      if (Sync.IsServer && !MyPlayerAdministrationSystem.IsElevatedUser(senderId))
      {
        MyEventContext.ValidationFailed();
        return;
      }

      // Runs on each machine that handles the event.
      Static.DecayEntitiesOfType_Internal(typeDef);
    }

    private void DecayEntitiesOfType_Internal(MyDefinitionId typeDef)
    {
      var enumerator = m_scheduledDecays.GetEnumerator();
      enumerator.MoveNext();
      while (enumerator.HasCurrent)
      {
        var decayComp = enumerator.Current;
        if (decayComp.DefinitionBase.Id == typeDef)
        {
          // The return value of Update is ignored; every matching entry is handed to
          // HandleDecayRequest, which removes it and so advances the enumerator.
          decayComp.Update();
          HandleDecayRequest(decayComp, ref enumerator);
        }
        else
        {
          enumerator.MoveNext();
        }
      }
    }

    public bool IsEntityProtected(long entityId)
    {
      return m_protectedEntityIDs.Contains(entityId);
    }
  }
}
