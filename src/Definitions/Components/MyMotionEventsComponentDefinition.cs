/*
 * Builds the motion event table for a component: velocity thresholds and angular-velocity
 * thresholds, each paired with an event name, plus an optional impact event. Init converts angular
 * values from RPM to radians per second and stores squared speeds. It then sorts both arrays by
 * ascending speed and collects every event name into a set that HasEvent queries.
 */
using Medieval.ObjectBuilders.Definitions.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.Definitions.Components
{
  [MyDefinitionType(typeof(MyObjectBuilder_MotionEventsComponentDefinition), null)]
  public class MyMotionEventsComponentDefinition : MyEntityComponentDefinition
  {
    public ContinuousEventStop[] VelocityEvents = Array.Empty<ContinuousEventStop>();
    public ContinuousEventStop[] AngularVelocityEvents = Array.Empty<ContinuousEventStop>();
    public string ImpactEvent { get; private set; }

    private readonly HashSet<string> m_events = new HashSet<string>();

    public bool HasEvent(string @event)
    {
      if (!string.IsNullOrWhiteSpace(ImpactEvent))
        if (ImpactEvent == @event)
          return true;

      return m_events.Contains(@event);
    }

    protected override void Init(MyObjectBuilder_DefinitionBase builder)
    {
      base.Init(builder);
      var def = (MyObjectBuilder_MotionEventsComponentDefinition)builder;
      if (!def.VelocityEvents.IsNullOrEmpty())
      {
        // The ContinuousEventStop constructor squares each speed, so sorting and comparison work
        // on squared values.
        VelocityEvents = def.VelocityEvents.Select(x => new ContinuousEventStop(x.Speed, x.Threshold, x.Name)).ToArray();
        Array.Sort(VelocityEvents, ContinuousEventStop.Comparer);
      }
      if (!def.AngularVelocityEvents.IsNullOrEmpty())
      {
        // Angular velocities are given in RPM: 60 RPM becomes 2π ≈ 6.28 rad/s, which is about 39.5
        // once squared.
        AngularVelocityEvents = def.AngularVelocityEvents.Select(x => new ContinuousEventStop(RpmToRads(x.Velocity), x.Threshold, x.Name)).ToArray();
        Array.Sort(AngularVelocityEvents, ContinuousEventStop.Comparer);
      }
      if (!string.IsNullOrWhiteSpace(def.ImpactEvent))
      {
        ImpactEvent = def.ImpactEvent;
      }

      m_events.Add(ImpactEvent);
      m_events.UnionWith(VelocityEvents.Select(x => x.Event));
      m_events.UnionWith(AngularVelocityEvents.Select(x => x.Event));

      if (VelocityEvents == null && ImpactEvent == null && AngularVelocityEvents == null)
        throw new InitializationException("No events were specified!");
    }

    private static float RpmToRads(float rpm)
    {
      // Divides by 60 to get revolutions per second, then multiplies by 2π, so 30 RPM gives π ≈
      // 3.14 rad/s.
      return rpm / 60.0f * (2 * (float)Math.PI);
    }
    
    public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
    {
      return (MyObjectBuilder_MotionEventsComponentDefinition)base.GetObjectBuilder();
    }

    public readonly struct ContinuousEventStop
    {
      public readonly float VelocitySquared;
      public readonly MyValueEventThreshold Threshold;
      public readonly string Event;

      /// <summary>
      /// Stores the square of the given speed, so a negative speed orders the same as its positive
      /// value.
      /// </summary>
      public ContinuousEventStop(float velocity, MyValueEventThreshold threshold, string @event)
      {
        VelocitySquared = velocity * velocity;
        Threshold = threshold;
        Event = @event;
      }
      public static readonly IComparer<ContinuousEventStop> Comparer = new ComparerMcCompareFace();

      private class ComparerMcCompareFace : IComparer<ContinuousEventStop>
      {
        public int Compare(ContinuousEventStop x, ContinuousEventStop y)
        {
          // The sign of the squared-speed difference orders stops by ascending speed, and equal
          // speeds compare as 0.
          return Math.Sign(x.VelocitySquared - y.VelocitySquared);
        }
      }
    }
  }
}
