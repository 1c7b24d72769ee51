/*
 * Supplies crafting power when a character uses an entity, in one of two modes chosen by the
 * definition. In non-continuous mode, one use starts a burst at full power that counts down and
 * then fades. In continuous mode, Use must keep arriving every tick: UpdatePower ramps efficiency
 * up quadratically over WindUpTime while held, then down over WindDownTime once released. Both
 * modes share m_remainingTime, which is saved as an absolute game time. The component raises the
 * start and stop events on the event bus, and efficiency changes reach OnPowerChanged and the
 * attachment animation's playback speed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Medieval.Entities.UseObject;
using Sandbox.Game;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Localization;
using Sandbox.Graphics;
using VRage;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Input;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Crafting.Power
{
	[MyComponent(typeof(MyObjectBuilder_UsePowerProviderComponent))]
	[MyDependency(typeof(MyUseObjectsComponentBase), Critical = true)]
	[MyDependency(typeof(MyComponentEventBus))]
	[MyDependency(typeof(MyAttachmentAnimationComponent))]
	public class MyUsePowerProviderComponent : MyMultiComponent, IPowerProvider, IMyGenericUseObjectInterfaceFiltered, IMyGenericUseObjectInterface, IMyComponentEventProvider
	{
		private MyUsePowerProviderComponentDefinition m_definition;

		/// <summary>
		/// While a continuous hold winds up, this counts time held. Otherwise it is the time left
		/// before power stops.
		/// </summary>
		private TimeSpan m_remainingTime = ZeroTime;

		[Automatic]
		private readonly MyUseObjectsComponentBase m_useObjectsComponent;

		[Automatic]
		private readonly MyComponentEventBus m_eventBus;

		[Automatic]
		private readonly MyAttachmentAnimationComponent m_animationComponent;

		/// <summary>
		/// Set by Use and cleared at the end of every UpdatePower, so a hold only counts for ticks
		/// in which Use was called again.
		/// </summary>
		private bool m_isDown = false;
		private float m_powerEfficiency = 0;

		public TimeSpan PoweredUntil => Sandbox.Game.World.MySession.Static.ElapsedGameTime + m_remainingTime;

		private static readonly TimeSpan ZeroTime = TimeSpan.FromTicks(0);

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			m_definition = definition as MyUsePowerProviderComponentDefinition;
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();
			// A loaded component that still has time left re-registers its update so the power can
			// finish fading.
			if(m_remainingTime > ZeroTime)
			{
				AddFixedUpdate(UpdatePower);
			}
		}

		public override bool IsSerialized => true;

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);
			var builderActual = builder as MyObjectBuilder_UsePowerProviderComponent;
			if(builderActual.PoweredUntil.HasValue)
			{
				// Turns the saved absolute end into time left. For example, an end of 130 s at 120
				// s elapsed gives 10 s, and at 140 s elapsed it clamps to zero.
				m_remainingTime = TimeSpan.FromTicks(builderActual.PoweredUntil.Value) - Sandbox.Game.World.MySession.Static.ElapsedGameTime;
				if(m_remainingTime < ZeroTime)
				{
					m_remainingTime = ZeroTime;
				}
			}
		}

		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			var result = base.Serialize(copy);
			var resultActual = result as MyObjectBuilder_UsePowerProviderComponent;

			if(m_remainingTime > ZeroTime)
			{
				// Stored as an absolute game time in ticks, and only while time remains.
				resultActual.PoweredUntil = (Sandbox.Game.World.MySession.Static.ElapsedGameTime + m_remainingTime).Ticks;
			}

			return result;
		}

		[FixedUpdate(false, -1)]
		private void UpdatePower()
		{
			// Fixed step of one sixtieth of a second per call, independent of real frame time.
			TimeSpan delta = TimeSpan.FromSeconds(1f / 60f);

			float oldEfficiency = m_powerEfficiency;
			if (m_isDown)
			{
				m_remainingTime += delta;
				// Once at full power, holding keeps it there: the counter then holds the wind-down
				// time, which may be shorter than the wind-up.
				if (m_powerEfficiency < 1 && m_remainingTime < m_definition.WindUpTime)
				{
					// Quadratic ramp: with a 2 s WindUpTime and 1 s held, 0.5 squared gives
					// efficiency 0.25.
					double time = m_remainingTime.TotalSeconds / m_definition.WindUpTime.TotalSeconds;
					time *= time;
					m_powerEfficiency = (float)MathHelper.Lerp(0, 1, time);
				}
				else
				{
					m_powerEfficiency = 1;
					m_remainingTime = m_definition.WindDownTime;
				}
			}
			else
			{
				m_remainingTime -= delta;
				// Above WindDownTime (a burst still inside ProvidedPower), efficiency stays at the
				// burst's full power.
				if(m_remainingTime <= m_definition.WindDownTime)
				{
					// With a zero WindDownTime, power stops on the first tick at or below it.
					// Otherwise, for example, 0.5 s left of a 1 s wind-down gives 0.25.
					if (m_remainingTime > ZeroTime && m_definition.WindDownTime > ZeroTime)
					{
						double time = m_remainingTime.TotalSeconds / m_definition.WindDownTime.TotalSeconds;
						time *= time;
						m_powerEfficiency = (float)MathHelper.Lerp(0, 1, time);
					}
					else
					{
						// Full stop: clear the state, unregister the update and raise the stop
						// event.
						m_powerEfficiency = 0;
						m_remainingTime = ZeroTime;
						RemoveFixedUpdate(UpdatePower);

						m_eventBus?.Invoke(m_definition.StopPowerEvent, false);
					}
				}
			}

			m_isDown = false;
			// Listeners and animation speed are touched only on an actual change; the flag passed
			// says whether any power remains.
			if(oldEfficiency != m_powerEfficiency)
			{
				OnPowerChanged?.Invoke(this, m_powerEfficiency > 0);
				m_animationComponent?.SetPlaybackSpeed(m_powerEfficiency);
			}
		}



		public float PowerEfficiency => m_powerEfficiency;

		public string PowerProviderName => VRage.MyTexts.GetString(MyMedievalTexts.CraftingScreen_PowerProvider_Manual);

		public event PowerStateChangedDelegate OnPowerChanged;

		public IEnumerable<MyInventoryBase> AdditionalInventories
		{
			get
			{
				yield break;
			}
		}

		/// <summary>
		/// The IPowerProvider accounting is minimal here: potential power is zero, consumption
		/// returns the amount asked, and returned power is ignored.
		/// </summary>
		public TimeSpan ComputePotentialPower(TimeSpan startTime, TimeSpan endTime)
		{
			return TimeSpan.FromTicks(0);
		}

		public TimeSpan ConsumePotentialPower(TimeSpan consumedTime)
		{
			return consumedTime;
		}

		public void ReturnPower(TimeSpan amount)
		{
		}

		public bool TryConsumePower(TimeSpan amount)
		{
			// Ignores the amount and succeeds while any time remains, that is while
			// m_remainingTime is positive.
			return PoweredUntil > Sandbox.Game.World.MySession.Static.ElapsedGameTime;
		}



		public UseActionEnum SupportedActions => UseActionEnum.UseInteractive;

		public UseActionEnum PrimaryAction => UseActionEnum.UseInteractive;

		public UseActionEnum SecondaryAction => UseActionEnum.UseInteractive;

		public bool ContinuousUsage => m_definition.IsContinuous;

		public MyActionDescription GetActionInfo(string dummyName, UseActionEnum actionEnum)
		{
			// The localized key bound to the character-use input is passed as the text's format
			// parameter.
			var localized = MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false);
			if(m_definition.IsContinuous)
			{
				return new MyActionDescription
				{
					Text = MyMedievalTexts.CraftingScreen_PowerProvider_Manual_Continuous,
					FormatParams = new object[]
					{
						localized,
					},
					IsTextControlHint = false,
					IsPrimary = false,
					Icon = string.Empty
				};
			}
			else
			{
				return new MyActionDescription
				{
					Text = MyMedievalTexts.CraftingScreen_PowerProvider_Manual_NonContinuous,
					FormatParams = new object[]
					{
						localized,
					},
					IsTextControlHint = false,
					IsPrimary = false,
					Icon = string.Empty
				};
			}
		}

		public bool AppliesTo(string dummyName)
		{
			// Applies to every dummy when none is named or the definition links none; otherwise
			// only to the exact linked name.
			if (dummyName != null)
			{
				if (m_definition?.LinkedUseObject != null)
				{
					return m_definition.LinkedUseObject == dummyName;
				}
			}
			return true;
		}

		public void Use(string dummyName, UseActionEnum actionEnum, MyEntity user)
		{
			if(m_definition.IsContinuous == false)
			{
				// Uses during a burst or its fade are ignored. A start sets, for example, 5 s
				// ProvidedPower plus 2 s WindDownTime for 7 s: full power for 5 s, then fading
				// over 2 s.
				if(m_remainingTime <= ZeroTime)
				{
					m_remainingTime = m_definition.ProvidedPower + m_definition.WindDownTime;
					m_powerEfficiency = 1;
					OnPowerChanged?.Invoke(this, true);
					m_animationComponent?.SetPlaybackSpeed(m_powerEfficiency);
					AddFixedUpdate(UpdatePower);
					m_eventBus?.Invoke(m_definition.StartPowerEvent, false);
				}
			}
			else
			{
				// Only the first Use per tick counts.
				if (m_isDown)
					return;
				m_isDown = true;
				// Starting from rest resets the counter and registers the update. If power is
				// still fading, the counter carries on from its current value.
				if (m_powerEfficiency <= 0)
				{
					m_remainingTime = ZeroTime;
					AddFixedUpdate(UpdatePower);
					m_eventBus?.Invoke(m_definition.StartPowerEvent, false);
				}
			}
		}

		public bool HasEvent(string eventName)
		{
			// True for either configured event name.
			return eventName == m_definition.StartPowerEvent || eventName == m_definition.StopPowerEvent;
		}
	}
}
