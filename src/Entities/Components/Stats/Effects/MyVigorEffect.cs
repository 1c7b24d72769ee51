/*
 * Keeps a vigor stat in sync with the rest of the character: each change in vigor is pushed into
 * affected max stats, tool stats and regen multipliers, and vigor itself moves in timed steps
 * drawn from separate gain and loss pool stats. Changes to either pool start a timer held in
 * m_nextVigorTick, and Tick then drains the pools step by step until both are empty, which clears
 * the timer again. The cached fields record how much has already been applied, so each update only
 * adds the difference and Deactivate can take it all back. It also scales hand-tool action values
 * by the current vigor.
 */
using Medieval.Definitions.Stats;
using Medieval.ObjectBuilders.Components.Stats;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Game;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Effects;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.GUI;
using Sandbox.Game.Inventory;
using Sandbox.Game.World;
using System;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Stats.Effects
{
	[MyEntityEffect(typeof(MyObjectBuilder_VigorEffect))]
	public class MyVigorEffect : MyEntityStatEffect, IMyToolEfficiencyMultiplier
	{
		private MyEntityStat m_vigorStat;
		private MyEntityStat m_vigorGainStat;
		private MyEntityStat m_vigorLossStat;
		/// <summary>
		/// Vigor relative to the definition's initial value, as last applied to the max and tool
		/// stats.
		/// </summary>
		private float m_cachedVigor;
		/// <summary>
		/// Integer part of that vigor, as last added to regen multipliers; kept separately because
		/// multipliers only take whole numbers.
		/// </summary>
		private int m_cachedMultiplier;
		/// <summary>
		/// Game time of the next vigor step; null while both pools are idle.
		/// </summary>
		private TimeSpan? m_nextVigorTick;

		public override void Init(MyEntityEffectDefinition definition, long applicantEntityId)
		{
			base.Init(definition, applicantEntityId);
		}

		public override void Deserialize(MyObjectBuilder_EntityEffect ob)
		{
			base.Deserialize(ob);
			var vigorEffectOb = ob as MyObjectBuilder_VigorEffect;
			m_cachedVigor = vigorEffectOb.CachedValue;

			if (vigorEffectOb.NextVigorTick.HasValue)
			{
				// The value was saved as a tick count by Serialize.
				m_nextVigorTick = new TimeSpan(vigorEffectOb.NextVigorTick.Value);
			}
		}

		public override MyObjectBuilder_EntityEffect Serialize()
		{
			MyObjectBuilder_EntityEffect ob = base.Serialize();
			var vigorEffectOb = ob as MyObjectBuilder_VigorEffect;
			vigorEffectOb.CachedValue = m_cachedVigor;
			if (m_nextVigorTick.HasValue)
			{
				vigorEffectOb.NextVigorTick = m_nextVigorTick.Value.Ticks;
			}

			return ob;
		}

		public override void Activate(MyEntityStatComponent owner)
		{
			base.Activate(owner);
			var vigorDef = base.Definition as MyVigorEffectDefinition;

			m_vigorStat = null;
			float vigorStatValue = 0f;
			if (Owner.TryGetStat(vigorDef.Stat, out m_vigorStat))
			{
				m_vigorStat.OnValueChanged += OnVigorChanged;
				vigorStatValue = m_vigorStat.Current;
				if (m_vigorStat.Definition.Initial != null)
				{
					vigorStatValue -= (float)m_vigorStat.Definition.Initial;
				}
			}

			// If the restored cache matches the current relative vigor, the tool stat bonuses are
			// not added a second time.
			bool ignoreMultiplierStats = m_cachedVigor == vigorStatValue;
			// With the cache reset, ApplyDelta adds the full relative vigor to the max stats and
			// regen multipliers.
			m_cachedVigor = 0;
			ApplyDelta(vigorStatValue, ignoreMultiplierStats);

			if (Owner.TryGetStat(vigorDef.GainStat, out m_vigorGainStat))
			{
				m_vigorGainStat.OnValueChanged += OnVigorGainChanged;
			}

			if (Owner.TryGetStat(vigorDef.LossStat, out m_vigorLossStat))
			{
				// Both pools share one handler, which checks both pools on every call.
				m_vigorLossStat.OnValueChanged += OnVigorGainChanged;
			}

			WantsTick = WantsTick || Sandbox.Game.Multiplayer.Sync.IsServer;
		}

		public override void Deactivate()
		{
			if (m_vigorStat != null)
			{
				m_vigorStat.OnValueChanged -= OnVigorChanged;
			}

			if (m_vigorGainStat != null)
			{
				m_vigorGainStat.OnValueChanged -= OnVigorGainChanged;
			}

			if (m_vigorLossStat != null)
			{
				m_vigorLossStat.OnValueChanged -= OnVigorGainChanged;
			}

			// Passing zero gives a negative delta of everything applied so far, so the affected
			// stats and multipliers go back to their values without vigor.
			ApplyDelta(0f);

			base.Deactivate();
		}

		public override void Tick(float timeSinceUpdate)
		{
			base.Tick(timeSinceUpdate);

			if (m_nextVigorTick != null && 
				MySession.Static.ElapsedGameTime >= m_nextVigorTick.Value)
			{
				ProcessVigorChange();
			}
		}

		private void OnVigorGainChanged(MyEntityStat stat, float oldValue, float newValue)
		{
			if (Owner == null)
			{
				return;
			}

			var vigorDef = Definition as MyVigorEffectDefinition;
			if (vigorDef.VigorGainEffect != null)
			{
				// This handler only adds the pool effects; they are removed in UpdateVigorEffects.
				bool shouldHaveGainEffect = m_vigorGainStat.Current > 0;
				bool hasGainEffect = Owner.HasEffect(vigorDef.VigorGainEffect.Value);

				if (shouldHaveGainEffect && hasGainEffect == false)
				{
					Owner.AddEffect(vigorDef.VigorGainEffect.Value);
				}
			}
			if (vigorDef.VigorLossEffect != null)
			{
				bool shouldHaveLossEffect = m_vigorLossStat.Current > 0;
				bool hasLossEffect = Owner.HasEffect(vigorDef.VigorLossEffect.Value);

				if (shouldHaveLossEffect && hasLossEffect == false)
				{
					Owner.AddEffect(vigorDef.VigorLossEffect.Value);
				}
			}

			// Only the first pool change while idle starts the timer; later changes leave the
			// existing schedule alone.
			if (m_nextVigorTick != null)
			{
				return;
			}

			ComputeNextVigorTickTime();
		}

		private void ComputeNextVigorTickTime()
		{
			var vigorDef = Definition as MyVigorEffectDefinition;
			// Fuller vigor gives a longer wait, e.g. with a 10 to 60 second range and vigor
			// halfway, 0.5 cubed is 0.125, so the next step comes 10 + 50 * 0.125 = 16.25 seconds
			// later.
			float normalizedVigor = (m_vigorStat.Current - m_vigorStat.Min) / (m_vigorStat.Max - m_vigorStat.Min);

			float interpValue = normalizedVigor;

			// Special curve
			interpValue = interpValue * interpValue * interpValue;

			// Interp between min max
			double nextTick = MathHelper.Lerp(vigorDef.VigorTickMin.TotalSeconds, vigorDef.VigorTickMax.TotalSeconds, interpValue);
			var tickTimespan = TimeSpan.FromTicks((long)((double)TimeSpan.TicksPerSecond * nextTick));
			m_nextVigorTick = MySession.Static.ElapsedGameTime + tickTimespan;
		}

		private void ProcessVigorChange()
		{
			MyEntityStat vigorGainStat = m_vigorGainStat;
			MyEntityStat vigorLossStat = m_vigorLossStat;
			float vigorGain = vigorGainStat;
			float vigorLoss = vigorLossStat;
			var vigorDef = Definition as MyVigorEffectDefinition;
			// With both pools empty the timer is cleared, and only a later pool change starts it
			// again.
			if (vigorGain == 0f && vigorLoss == 0f)
			{
				UpdateVigorEffects();
				m_nextVigorTick = null;
				return;
			}

			// Rescheduling before the pools are drained matters: setting the pool stats below
			// calls OnVigorGainChanged, which then sees a timer and returns without scheduling
			// again.
			ComputeNextVigorTickTime();
			// Each step moves at most MaxAmountPerTick from each pool, e.g. gain 7, loss 2 and a
			// limit of 5 leave the gain pool at 2, empty the loss pool and raise vigor by 3.
			if (vigorGain > vigorDef.MaxAmountPerTick)
			{
				vigorGainStat.Current -= vigorDef.MaxAmountPerTick;
				vigorGain = vigorDef.MaxAmountPerTick;
			}
			else
			{
				vigorGainStat.Current = 0.0f;
			}
			if (vigorLoss > vigorDef.MaxAmountPerTick)
			{
				vigorLossStat.Current -= vigorDef.MaxAmountPerTick;
				vigorLoss = vigorDef.MaxAmountPerTick;
			}
			else
			{
				vigorLossStat.Current = 0.0f;
			}
			float vigorDelta = vigorGain - vigorLoss;
			// This fires OnVigorChanged, which spreads the change through ApplyDelta.
			m_vigorStat.Current += vigorDelta;
			UpdateVigorEffects();
		}

		private void UpdateVigorEffects()
		{
			var vigorDef = Definition as MyVigorEffectDefinition;
			if (vigorDef.VigorGainEffect.HasValue)
			{
				// Adds or removes each pool effect so that it is present only while its pool is
				// above zero.
				bool shouldHaveGainEffect = m_vigorGainStat > 0;
				bool hasGainEffect = Owner.HasEffect(vigorDef.VigorGainEffect.Value);

				if (shouldHaveGainEffect && !hasGainEffect)
				{
					Owner.AddEffect(vigorDef.VigorGainEffect.Value);
				}
				else if (!shouldHaveGainEffect && hasGainEffect)
				{
					Owner.RemoveEffect(vigorDef.VigorGainEffect.Value);
				}
			}

			if (vigorDef.VigorLossEffect.HasValue)
			{
				bool shouldHaveLossEffect = m_vigorLossStat > 0;
				bool hasLossEffect = Owner.HasEffect(vigorDef.VigorLossEffect.Value);

				if (shouldHaveLossEffect && !hasLossEffect)
				{
					Owner.AddEffect(vigorDef.VigorLossEffect.Value);
				}
				else if (!shouldHaveLossEffect && hasLossEffect)
				{
					Owner.RemoveEffect(vigorDef.VigorLossEffect.Value);
				}
			}
		}

		private void OnVigorChanged(MyEntityStat stat, float oldValue, float newValue)
		{
			// Adjust the stats relative to the initial value
			float statDiff = newValue;
			if (m_vigorStat.Definition.Initial != null)
			{
				statDiff -= (float)m_vigorStat.Definition.Initial;
			}

			// Notify the user that their vigor has changed
			if (Owner != null && Owner.Entity == MySession.Static.LocalCharacter)
			{
				// Sounds follow whole-number crossings only, e.g. 4.9 to 5.1 plays the gained
				// sound while 5.1 to 5.8 plays nothing.
				int oldCast = (int)oldValue;
				int newCast = (int)newValue;

				if (oldCast < newCast)
				{
					var vigorDef = Definition as MyVigorEffectDefinition;
					if (!vigorDef.VigorGainedSound.IsNull) MyGuiAudio.PlaySound(vigorDef.VigorGainedSound);
				}
				else if (newCast < oldCast)
				{
					var vigorDef = Definition as MyVigorEffectDefinition;
					if (!vigorDef.VigorLostSound.IsNull) MyGuiAudio.PlaySound(vigorDef.VigorLostSound);
				}
			}

			ApplyDelta(statDiff);
		}

		private void ApplyDelta(float currentVigor, bool ignoreMultiplierStats = false)
		{
			// Max stats get the raw difference from the last applied value, so repeated calls
			// never add the same vigor twice.
			float vigorDelta = currentVigor - m_cachedVigor;
			var vigorDef = Definition as MyVigorEffectDefinition;

			// Apply stats
			foreach (var maxStat in vigorDef.AffectedMaxStats)
			{
				MyEntityStat stat = null;
				if (Owner.TryGetStat(maxStat, out stat))
				{
					stat.Max.AddValue(vigorDelta);
				}
			}

			if (!ignoreMultiplierStats)
			{
				// Tool stats get the difference as a fraction, e.g. a delta of 20 adds 0.2.
				float affectValue = vigorDelta / 100f;

				// Handle Percent-Based Tool.Action Bonus
				foreach (var toolStat in vigorDef.AffectedTools)
				{
					MyEntityStat stat = null;
					if (Owner.TryGetStat(toolStat, out stat))
					{
						stat.Current += affectValue;
					}
				}
			}

			// Apply multipliers
			int regenMultiplier = (int)currentVigor - m_cachedMultiplier;
			foreach (var regen in vigorDef.AffectedRegens)
			{
				MyEntityEffect effect = null;
				if (Owner.TryGetEffect(regen, out effect))
				{
					var entityEffect = effect as MyEntityStatEffect;
					if (entityEffect != null)
					{
						entityEffect.Regen.AddMultiplier(regenMultiplier);
					}
				}
			}

			// Cleanup
			m_cachedVigor = currentVigor;
			m_cachedMultiplier = (int)currentVigor;
		}

		public bool AffectsTool(MyHandItem item)
		{
			var itemDef = item.GetDefinition();
			var vigorDef = Definition as MyVigorEffectDefinition;
			// The AffectedTools entries are matched against the item's definition tags here, while
			// ApplyDelta uses them as stat ids.
			foreach (var tag in vigorDef.AffectedTools)
			{
				if (itemDef.Tags != null && itemDef.Tags.Contains(tag))
				{
					return true;
				}
			}

			return false;
		}

		public void ApplyValue(MyHandItemActionEnum action, ref float value)
		{
			var vigorDef = Definition as MyVigorEffectDefinition;
			// Vigor counts from 100, e.g. 120 gives 0.2, which the additive style adds after
			// scaling by the multiplier while any other style multiplies the value by it.
			float affectValue = (m_vigorStat.Current - 100f) / 100f;

			if (vigorDef.ToolSpeedMultiplier.Style == MultiplierValue.MultiplierStyle.Additive)
			{
				value += affectValue * vigorDef.ToolSpeedMultiplier;
			}
			else
			{
				value *= affectValue * vigorDef.ToolSpeedMultiplier;
			}
		}
	}
}
