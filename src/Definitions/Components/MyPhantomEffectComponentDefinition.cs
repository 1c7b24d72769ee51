/*
 * Extends the phantom detector definition with separate lists of enter and exit effect operations,
 * a power requirement, and a set of active states hashed from strings. Init first runs the base
 * shape setup, then rebuilds each collection from the builder. Each collection is cleared first,
 * so a repeated Init does not append duplicates. Replace operations that lack a replacement effect
 * are logged but still kept.
 */
using System;
using System.Collections.Generic;
using VRage.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using Medieval.ObjectBuilders.Definitions.Components;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using Medieval.ObjectBuilders.Definitions.Stats;
using VRage.ObjectBuilders;

namespace Medieval.Definitions.Components
{
  [MyDefinitionType(typeof(MyObjectBuilder_PhantomEffectComponentDefinition), null)]
  public class MyPhantomEffectComponentDefinition : MyPhantomComponentDefinition
  {
    /// <summary>
    /// The values None, Any and All are used by NeedsPower, and None is the default when the
    /// builder leaves it unset.
    /// </summary>
    public enum MyPowerProviderRequired
    {
      None,
      Any,
      All
    }

    private List<MyEffectOperation> m_enterEffects = new List<MyEffectOperation>();
    private List<MyEffectOperation> m_exitEffects = new List<MyEffectOperation>();

    public IReadOnlyList<MyEffectOperation> EnterEffects { get { return m_enterEffects; } }
    public IReadOnlyList<MyEffectOperation> ExitEffects { get { return m_exitEffects; } }

    // Power component required.
    public MyPowerProviderRequired NeedsPower { get; private set; }

    private HashSet<MyStringHash> m_activeStates = new HashSet<MyStringHash>();

    public IReadOnlyCollection<MyStringHash> ActiveStates { get { return m_activeStates; } }

    protected override void Init(MyObjectBuilder_DefinitionBase builder)
    {
      base.Init(builder);

      var phantom = builder as MyObjectBuilder_PhantomEffectComponentDefinition;

      m_enterEffects.Clear();
      if (phantom.EnterEffects != null)
      {
        foreach (var bEffect in phantom.EnterEffects)
        {
          var newEffect = new MyEffectOperation();
          // Each builder entry becomes a MyEffectOperation initialized from it. The Replace check
          // runs after Init because it reads the operation's parsed fields.
          newEffect.Init(bEffect);
          m_enterEffects.Add(newEffect);

          if (newEffect.Operation == MyEffectOperation.Operations.Replace)
          {
            if (!newEffect.ReplaceEffect.HasValue)
            {
              // This is only logged, and the operation stays in the list without a replacement
              // effect.
              Log.Error("PhantomEffectComponent has an effect set to Replace with no ReplaceEffect!");
            }
          }
        }
      }

      m_exitEffects.Clear();
      if (phantom.ExitEffects != null)
      {
        foreach (var bEffect in phantom.ExitEffects)
        {
          var newEffect = new MyEffectOperation();
          newEffect.Init(bEffect);
          m_exitEffects.Add(newEffect);

          if (newEffect.Operation == MyEffectOperation.Operations.Replace)
          {
            if (!newEffect.ReplaceEffect.HasValue)
            {
              Log.Error("PhantomEffectComponent has an effect set to Replace with no ReplaceEffect!");
            }
          }
        }
      }

      NeedsPower = MyPowerProviderRequired.None;
      if (phantom.NeedsPower.HasValue)
        NeedsPower = phantom.NeedsPower.Value;

      m_activeStates.Clear();
      if (phantom.ActiveStates != null)
      {
        foreach (var state in phantom.ActiveStates)
        {
          // States are stored as string hashes, so duplicate names collapse into one entry.
          m_activeStates.Add(MyStringHash.GetOrCompute(state));
        }
      }
    }
  }
}
