/*
 * Adjusts ranged-weapon accuracy and reload speed through an effect driven by its definition. Init
 * keeps the definition cast to the ranged-weapon type. Each Update method then changes the
 * caller's value in place, adding the multiplier when its style is Additive and multiplying by it
 * otherwise.
 */
using Medieval.Definitions.Stats;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Game.Entities.Entity.Stats.Effects;
using Sandbox.Game.EntityComponents.Character;
using System.Xml.Serialization;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;

namespace Medieval.Entities.Components.Stats.Effects;

[MyEntityEffect(typeof(MyObjectBuilder_RangedWeaponModifierEffect))]
public class MyRangedWeaponModifierEffect : MyEntityEffect, IMyRangedWeaponMultiplier
{
	private MyRangedWeaponModifierEffectDefinition m_definition;

	public override void Init(MyEntityEffectDefinition definition, long applicantEntityId)
	{
		base.Init(definition, applicantEntityId);
		m_definition = definition as MyRangedWeaponModifierEffectDefinition;
	}

	public void UpdateAccuracy(ref float value)
	{
		// Example: a value of 0.8 with an additive 0.2 becomes 1.0, while a multiplicative 1.5
		// makes it 1.2.
		if (m_definition.AccuracyMultiplier.Style == MultiplierValue.MultiplierStyle.Additive)
		{
			value += (float)m_definition.AccuracyMultiplier;
		}
		else
		{
			value *= (float)m_definition.AccuracyMultiplier;
		}
	}

	public void UpdateReloadSpeed(ref float value)
	{
		if (m_definition.ReloadSpeedMultiplier.Style == MultiplierValue.MultiplierStyle.Additive)
		{
			value += (float)m_definition.ReloadSpeedMultiplier;
		}
		else
		{
			value *= (float)m_definition.ReloadSpeedMultiplier;
		}
	}
}
