using Sandbox.Definitions;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Effects;
using VRage.Game;
using VRage.ObjectBuilders;
using Medieval.Definitions.Stats;
using Medieval.ObjectBuilders.Components.Stats;

namespace Medieval.Entities.Components.Stats.Effects
{
	/// <summary>
	/// This effect applies multipliers to a regen stat which increases the cost the longer the effect is applied.
	/// 
	/// The multiplier grows over time and is based on CostIncrease variable.
	/// The effect removes itself once the tracked stat reaches zero.
	/// </summary>
	[MyEntityEffect(typeof(MyObjectBuilder_ExponentialStatEffect))]
	public class MyExponentialStatEffect : MyEntityStatEffect
	{
		private MyEntityStat m_trackedStat;
		private float m_costIncrease = 0f;
		private float m_accumulator;

		public override void Init(MyEntityEffectDefinition definition, long applicantEntityId)
		{
			// Init only reads the cost rate. The stat to track is resolved in Activate, once an
			// owner exists.
			base.Init(definition, applicantEntityId);

			MyExponentialStatEffectDefinition expDefinition = Definition as MyExponentialStatEffectDefinition;
			m_costIncrease = expDefinition.CostIncrease;
		}

		public override void Activate(MyEntityStatComponent owner)
		{
			base.Activate(owner);

			// Drop any earlier subscription so that a repeated Activate never leaves two handlers
			// on the stat.
			if (m_trackedStat != null)
			{
				m_trackedStat.OnValueChanged -= OnStatValueChanged;
				m_trackedStat = null;
			}

			MyExponentialStatEffectDefinition expDefinition = Definition as MyExponentialStatEffectDefinition;
			if (Owner.TryGetStat(expDefinition.Stat, out m_trackedStat) == false)
			{
				// If we fail to find what stat we should track, then track the default stamina (if available)
				m_trackedStat = Owner.GetStamina();
			}

			// Stamina may be missing too. Then nothing is tracked and the effect never removes
			// itself.
			if (m_trackedStat != null)
			{
				m_trackedStat.OnValueChanged += OnStatValueChanged;
			}
		}

		public override void Tick(float timeSinceUpdate)
		{
			// Fractions carry over between ticks, so only whole steps reach Regen. For example,
			// with CostIncrease 0.3 and 1 s ticks, nothing is added until the fourth tick (1.2),
			// which adds 1 and keeps 0.2.
			m_accumulator += (m_costIncrease * timeSinceUpdate);
			var roundedMultiplier = (int)m_accumulator;
			m_accumulator -= roundedMultiplier;
			Regen.AddMultiplier(roundedMultiplier);
			base.Tick(timeSinceUpdate);
		}

		public override void Deactivate()
		{
			if (m_trackedStat != null)
			{
				m_trackedStat.OnValueChanged -= OnStatValueChanged;
				m_trackedStat = null;
			}

			base.Deactivate();
		}

		/// <summary>
		/// Get notified when tracked stat value changes, if stat value changes to zero remove the effect.
		/// </summary>
		/// <param name="stat"></param>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		private void OnStatValueChanged(MyEntityStat stat, float oldValue, float newValue)
		{
			// The owner may no longer be available, stop tracking in that case
			if (Owner == null)
			{
				if (m_trackedStat != null)
				{
					m_trackedStat.OnValueChanged -= OnStatValueChanged;
					m_trackedStat = null;
				}
				return;
			}

			// Once the stat reaches zero we want to remove the entire effect
			if (newValue <= 0.0f)
			{
				// Negative values also count as used up.
				Owner.RemoveEffect(Definition.Id);
			}
		}
	}
}
