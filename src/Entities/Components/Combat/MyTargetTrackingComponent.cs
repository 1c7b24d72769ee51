/*
 * Keeps a character locked onto a nearby lockable entity and steers its body yaw and head pitch
 * toward that entity. Each tick, candidates from the targeting component's detectable entities are
 * scored by distance, angle, combat mode and bot hostility. An immediate lock or a delayed switch
 * is then made. While locked, handlers on the movement component rewrite movement input, rotation
 * input and the post-physics transform. A player-adjustable yaw and pitch offset shifts the aim,
 * and blocking confines that offset to an ellipse. Enabling automatic locking registers three
 * fixed updates: locking, properties (swing direction, cues, target-changed events) and HUD
 * drawing. A decaying threat table can filter candidates.
 */
using Medieval.Definitions.Combat;
using Medieval.Definitions.Components;
using Medieval.ObjectBuilders.Combat;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.ObjectBuilders;
using VRage.Definitions;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Components;
using VRage.Library.Utils;
using VRage.ModAPI;
using VRageMath;
using Sandbox.Game.Entities.Character.Components;
using VRage.Utils;
using Sandbox.Game.World;
using Sandbox.Game.Gui;
using VRage.Game;
using VRageRender;
using VRage.Input;
using VRage.Engine;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.EntityComponents.Camera;
using VRage.Game.Components.Session;
using VRage.Game.Entity.UseObject;
using Sandbox.Game.AI.Navigation;
using Sandbox.Graphics.GUI;
using VRage.Components;
using Sandbox.Game.Entities.Character;
using VRage.Input.Devices.Keyboard;
using VRage.Audio;
using Sandbox.Game.GUI;
using VRage.FileSystem;
using Sandbox.Game.AI;
using VRage.Components.Entity.Camera;
using VRage.Network;
using VRage.Replication;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Players;
using Sandbox.Game.Multiplayer;
using VRage.Components.Entity.CubeGrid;
using VRage;

namespace Medieval.Entities.Components.Combat
{
	/// <summary>
	/// The targeting component is a critical dependency and is dereferenced without null checks.
	/// The movement handlers are only hooked when a movement component is present in the container.
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_TargetTrackingComponent))]
	[MyDependency(typeof(MyTargetingComponentBase), Critical = true)]
	[MyDependency(typeof(MyCharacterMovementComponent))]
	[ReplicatedComponent]
	public class MyTargetTrackingComponent : MyEntityComponent, IMyEventOwner, IMyEventProxy
	{
		/// <summary>
		/// Describes one HUD segment for a swing direction and fades its color toward a target
		/// color over a fixed time.
		/// </summary>
		private class SegmentData
		{
			/// <summary>
			/// Length of a color fade, in seconds of game time.
			/// </summary>
			private const double Duration = 0.2;
			public string Texture { get; private set; }
			public string BlockingTexture { get; private set; }
			public string ChargingTexture { get; private set; }
			public Vector2 Size { get; private set; }
			public SwingDirection Direction { get; private set; }
			public Color TargetColor { get; private set; }
			/// <summary>
			/// Null means no fade has started, so CurrentColor returns TargetColor directly.
			/// </summary>
			public TimeSpan? TargetSet { get; private set; }
			public Vector2 UpVector { get; private set; }
			public Color CurrentColor
			{
				get
				{
					// Blends linearly from m_sourceColor to TargetColor. For example, 0.1 s after
					// SetTarget, t is 0.5 and the color is halfway; past 0.2 s it is TargetColor.
					if (!TargetSet.HasValue)
						return TargetColor;
					var diff = MySession.Static.ElapsedGameTime - TargetSet.Value;
					var d = diff.TotalSeconds;
					if (d > Duration)
					{
						return TargetColor;
					}
					var t = (float)(d / Duration);
					return Color.Lerp(m_sourceColor, TargetColor, t);
				}
			}

			private Color m_sourceColor = Color.White;

			public SegmentData(SwingDirection direction, Color initialColor)
			{
				Direction = direction;
				m_sourceColor = initialColor;
				TargetColor = initialColor;
				TargetSet = null;
				// UpVector is screen-up (negative Y) for Forward, and screen-up rolled by plus or
				// minus 120 degrees for the side segments, so the three segments sit 120 degrees
				// apart.
				switch (Direction)
				{
					case SwingDirection.Forward:
						UpVector = -Vector2.UnitY;
						Texture = @"Textures\HUD\AttackIndicators\CombatHUD_Top_Default.png";
						BlockingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Top_Inner.png";
						ChargingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Top_Arrow.png";
						Size = new Vector2(512, 190);
						break;
					case SwingDirection.Left:
						UpVector = Vector2.Transform(-Vector2.UnitY, Quaternion.CreateFromYawPitchRoll(0, 0, MathHelper.ToRadians(120)));
						Texture = @"Textures\HUD\AttackIndicators\CombatHUD_Right_Default.png";
						BlockingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Right_Inner.png";
						ChargingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Right_Arrow.png";
						Size = new Vector2(256, 322);
						break;
					case SwingDirection.Right:
						UpVector = Vector2.Transform(-Vector2.UnitY, Quaternion.CreateFromYawPitchRoll(0, 0, MathHelper.ToRadians(-120)));
						Texture = @"Textures\HUD\AttackIndicators\CombatHUD_Left_Default.png";
						BlockingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Left_Inner.png";
						ChargingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Left_Arrow.png";
						Size = new Vector2(256, 322);
						break;
				}
			}

			public void SetTarget(Color targetColor)
			{
				// Captures the currently visible blended color as the new source, so retargeting
				// in the middle of a fade continues from what is on screen instead of jumping.
				m_sourceColor = CurrentColor;
				TargetColor = targetColor;
				TargetSet = MySession.Static.ElapsedGameTime;
			}

			/// <summary>
			/// Sets both ends of the fade to flashColor, so CurrentColor returns flashColor
			/// throughout and after the fade window.
			/// </summary>
			public void Flash(Color flashColor, Color finalColor)
			{
				m_sourceColor = flashColor;
				TargetColor = flashColor;
				TargetSet = MySession.Static.ElapsedGameTime;
			}
		}

		public delegate void SwingDirectionChangedDelegate(MyTargetTrackingComponent targetTracking, SwingDirection oldDirection, SwingDirection newDirection);
		public event SwingDirectionChangedDelegate OnSwingDirectionChanged;

		public delegate void TargetChangedDelegate(MyTargetTrackingComponent targetTrackingComponent, MyTargetLockableEntityComponent oldTarget, MyTargetLockableEntityComponent newTarget);
		public event TargetChangedDelegate OnTargetChanged;

		public MyTargetTrackingComponentDefinition Definition { get; private set; }

		/// <summary>
		/// These defaults are replaced in Init by the definition's colors.
		/// </summary>
		private Color m_defaultColor = new Color(237, 216, 171);
		private Color m_blockingColor = Color.Blue;
		private Color m_chargingColor = Color.Red;

		/// <summary>
		/// One HUD indicator per target that has been current. Non-current ones fade out in
		/// DrawTargetingIndicator and are removed there.
		/// </summary>
		private Dictionary<MyTargetLockableEntityComponent, MyTargetTrackingIndicator> m_indicators = new Dictionary<MyTargetLockableEntityComponent, MyTargetTrackingIndicator>();

		public SwingDirection CurrentSwingDirection { get; private set; }

		private bool m_isBlocking = false;
		/// <summary>
		/// Game time of the last change in blocking state; it drives the 0.06 s blockingAmount
		/// ramp.
		/// </summary>
		private TimeSpan m_blockChangeTime;

		/// <summary>
		/// None when not charging; passed through to every indicator draw.
		/// </summary>
		private SwingDirection m_chargeDirection = SwingDirection.None;

		/// <summary>
		/// Static tuning values are shared by every instance. Init overwrites several of them, so
		/// the most recently initialized definition applies to all components.
		/// </summary>
		public static bool UseThreatTablePrioritization = false;

		public static float UnlockingDistance = 4f;
		public static float UnlockingAngle = 30f;
		public static float UnlockingHeight = 1.5f;

		/// <summary>
		/// Fractions of UnlockingAngle that give the horizontal and vertical half-axes of the
		/// blocking offset ellipse.
		/// </summary>
		public static float BlockingMaxAngleMultiplierX = 0.9f;
		public static float BlockingMaxAngleMultiplierY = 0.75f;

		/// <summary>
		/// Slerp fraction applied per call when turning toward the target.
		/// </summary>
		public static float InterpolateRate = 0.3f;

		/// <summary>
		/// Positive multipliers on the candidate score. Because they are positive, they never
		/// change the score's sign, only its size.
		/// </summary>
		public static float NonCombatantPriorityMultiplier = 0.2f;
		public static float HostileAIPriorityMultiplier = 1200f;

		private MyTargetingComponentBase m_targeting;
		private MyCharacterMovementComponent m_movement;

		/// <summary>
		/// The entity currently locked; null when nothing is locked.
		/// </summary>
		private MyTargetLockableEntityComponent m_currentTarget;

		/// <summary>
		/// m_lastTarget remembers a lock lost by leaving range or angle, so TryEnsureTarget can
		/// restore it. m_selectedNewTarget is a candidate waiting for the delayed ChangeTarget
		/// callback.
		/// </summary>
		private MyTargetLockableEntityComponent m_lastTarget;
		private MyTargetLockableEntityComponent m_selectedNewTarget;
		private const long TargetSwitchDelay = 600;
		/// <summary>
		/// Time of the last lock; UpdateTargetLocking does not re-evaluate candidates until 100 ms
		/// after it.
		/// </summary>
		private TimeSpan m_targetLockTime;

		[FixedUpdate(false)]
		private void DrawTargetingIndicator()
		{
			// Draws only for the local player's own character and only when the HUD is not
			// minimal.
			if (MyHud.MinimalHud) return;
			if (Entity != MySession.Static.LocalCharacter)
				return;

			// blockingAmount ramps linearly from 0 to 1 over 0.06 s after a blocking change and is
			// then squared. For example, 0.03 s after a change it is 0.5, squared to 0.25.
			float blockingAmount = 1;
			float changeRate = 0.06f;
			var blockDiff = MySession.Static.ElapsedGameTime - m_blockChangeTime;
			if (blockDiff.TotalSeconds > changeRate)
			{
				blockingAmount = 1.0f;
			}
			else
			{
				blockingAmount = (float)(blockDiff.TotalSeconds / changeRate);
			}
			blockingAmount *= blockingAmount;

			// Indicators are created lazily the first time a target becomes current, copying
			// styling from the definition.
			if (CurrentTarget != null && !m_indicators.ContainsKey(CurrentTarget))
			{
				var indicator = new MyTargetTrackingIndicator(this);
				indicator.TrackedEntity = CurrentTarget;
				indicator.CombatComponent = Entity.Get<MyCombatComponent>();
				indicator.DefaultColor = Definition.DefaultColor;
				indicator.BlockingColor = Definition.BlockingColor;
				indicator.ChargingColor = Definition.ChargingColor;
				indicator.IndicatorScale = Definition.IndicatorScale;
				indicator.IndicatorVerticalOffset = Definition.IndicatorVerticalOffset;
				indicator.IndicatorMinOffset = Definition.IndicatorMinOffset;
				indicator.IndicatorMaxOffset = Definition.IndicatorMaxOffset;
				indicator.IndicatorInactiveTransparency = Definition.IndicatorInactiveTransparency;
				m_indicators[CurrentTarget] = indicator;
			}

			// Removals are collected and applied after the loop, because removing from a
			// Dictionary while enumerating it throws.
			HashSet<MyTargetLockableEntityComponent> indicatorsToBeRemoved = new HashSet<MyTargetLockableEntityComponent>();
			foreach (var kv in m_indicators)
			{
				var indicator = kv.Value;
				if (kv.Key == CurrentTarget)
				{
					indicator.Alpha = 1;
					indicator.Draw(CurrentSwingDirection, m_chargeDirection, m_isBlocking, blockingAmount);
				}
				else
				{
					// The first frame a tracked target is not current stamps when tracking was
					// lost; the fade is timed from that stamp.
					if (indicator.TrackingLostTime == null)
					{
						indicator.TrackingLostTime = MySession.Static.ElapsedGameTime;
					}

					// Alpha is (1 - t / 0.5) squared, clamped to zero or above. At t = 0.25 s it
					// is 0.5 squared, 0.25. Alpha is assigned after Draw, so each draw uses the
					// previous frame's alpha.
					float time = (float)(MySession.Static.ElapsedGameTime - indicator.TrackingLostTime.Value).TotalSeconds;
					float former = 1 - time / 0.5f;
					former = MathHelper.Clamp(former, 0, 1);
					indicator.Draw(CurrentSwingDirection, m_chargeDirection, m_isBlocking, blockingAmount);
					indicator.Alpha = former * former;
					// Alpha drops below 0.05 once 1 - t / 0.5 falls below about 0.224, that is
					// after roughly 0.39 s, and then the indicator is dropped.
					if (indicator.Alpha < 0.05f)
						indicatorsToBeRemoved.Add(kv.Key);
				}
			}

			foreach (var indicator in indicatorsToBeRemoved)
			{
				m_indicators.Remove(indicator);
			}
		}

		public void SetBlocking(bool isBlocking)
		{
			// The time is stamped only on an actual change, so repeated calls with the same value
			// do not restart the ramp.
			if (m_isBlocking != isBlocking)
				m_blockChangeTime = MySession.Static.ElapsedGameTime;
			m_isBlocking = isBlocking;
		}

		public void SetCharging(SwingDirection direction)
		{
			m_chargeDirection = direction;
		}

		public void FlashImpact(SwingDirection direction)
		{
		}

		public MyTargetLockableEntityComponent CurrentTarget
		{
			get { return m_currentTarget; }
		}

		/// <summary>
		/// The target last reported through OnTargetChanged. It is compared against m_currentTarget
		/// to detect changes and to pick lock or unlock cues.
		/// </summary>
		private MyTargetLockableEntityComponent m_lastReportedTarget;

		private bool m_automaticLockingEnabled;
		/// <summary>
		/// Toggling this registers or removes the three fixed updates. Assigning the current value
		/// does nothing, so updates are never registered twice.
		/// </summary>
		public bool EnableAutomaticLocking
		{
			get => m_automaticLockingEnabled;
			set
			{
				if (value == m_automaticLockingEnabled)
					return;

				m_automaticLockingEnabled = value;
				if (m_automaticLockingEnabled)
				{
					// Locking runs at the priority of UpdateCharacterRotationProxy. Property
					// updates and drawing run at the priority of RenderIndicatorProxy, which is
					// ordered after the third-person camera controller.
					AddFixedUpdate(UpdateTargetLocking, MyUpdatePriorityManager.Instance.GetPriority(typeof(UpdateCharacterRotationProxy)));
					AddFixedUpdate(UpdateTargetingProperties, MyUpdatePriorityManager.Instance.GetPriority(typeof(RenderIndicatorProxy)));
					AddFixedUpdate(DrawTargetingIndicator, MyUpdatePriorityManager.Instance.GetPriority(typeof(RenderIndicatorProxy)));

					// On re-enable, if there is no valid current target, the last reported one
					// becomes current again. m_currentTarget is then non-null here, so the locked
					// cue is played and listeners are notified.
					if (m_lastReportedTarget != null && (CurrentTarget == null || !CurrentTarget.IsValidTarget))
					{
						m_currentTarget = m_lastReportedTarget;
						PlaySound(m_currentTarget != null ? Definition.TargetLockedCue : Definition.TargetUnlockedCue);
						if (OnTargetChanged != null)
							OnTargetChanged(this, m_lastReportedTarget, CurrentTarget);
					}
				}
				else
				{
					// Disabling clears the lock but leaves m_lastReportedTarget untouched; that is
					// what lets a later re-enable restore it in the branch above.
					RemoveFixedUpdate(UpdateTargetLocking);
					RemoveFixedUpdate(UpdateTargetingProperties);
					RemoveFixedUpdate(DrawTargetingIndicator);
					m_currentTarget = null;

					PlaySound(Definition.TargetUnlockedCue);
					if (OnTargetChanged != null)
						OnTargetChanged(this, m_lastReportedTarget, CurrentTarget);
				}
			}
		}
		/// <summary>
		/// Copies definition tuning into the shared statics and the colors into this instance. The
		/// definition is expected to be a MyTargetTrackingComponentDefinition.
		/// </summary>
		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			Definition = definition as MyTargetTrackingComponentDefinition;
			UnlockingDistance = Definition.UnlockingDistance;
			UnlockingAngle = Definition.UnlockingAngle;
			UnlockingHeight = Definition.UnlockingHeight;
			InterpolateRate = Definition.InterpolateRate;
			m_defaultColor = Definition.DefaultColor;
			m_blockingColor = Definition.BlockingColor;
			m_chargingColor = Definition.ChargingColor;
		}

		/// <summary>
		/// Caches sibling components and subscribes to the movement component's input and physics
		/// hooks. OnBeforeRemovedFromContainer undoes this in the same order.
		/// </summary>
		public override void OnAddedToContainer()
		{
			m_targeting = Container.Get<MyTargetingComponentBase>();
			m_movement = Container.Get<MyCharacterMovementComponent>();
			if (m_movement != null)
			{
				m_movement.MovementIndicatorHandler += m_movement_MovementIndicatorHandler;
				m_movement.RotationIndicatorHandler += m_movement_RotationIndicatorHandler;
				m_movement.OnPostProcessPhysicalMovement += m_movement_OnPostProcessPhysicalMovement;
				m_movement.RotateHeadHandler += m_movement_RotateHeadHandler;
			}
		}

		public override void OnBeforeRemovedFromContainer()
		{
			m_targeting = null;
			if (m_movement != null)
			{
				m_movement.MovementIndicatorHandler -= m_movement_MovementIndicatorHandler;
				m_movement.RotationIndicatorHandler -= m_movement_RotationIndicatorHandler;
				m_movement.OnPostProcessPhysicalMovement -= m_movement_OnPostProcessPhysicalMovement;
				m_movement.RotateHeadHandler -= m_movement_RotateHeadHandler;
				m_movement = null;
			}
			base.OnBeforeRemovedFromContainer();
		}

		public override string DebugName => "MyTargetTrackingComponent";

		/// <summary>
		/// X is a yaw offset in radians added to the facing direction toward the target. Y is a
		/// head-pitch offset relative to the pitch that looks straight at the target.
		/// </summary>
		private Vector2D m_rotationOffset = Vector2.Zero;
		public Vector2D RotationOffset => m_rotationOffset;

		/// <summary>
		/// Re-locks onto the remembered target if it is still valid and within the targeting
		/// detection distance, UnlockingAngle and UnlockingHeight. It returns true only when a lock
		/// was made.
		/// </summary>
		public bool TryEnsureTarget(bool forceCenteredLock = false)
		{
			// Seeds m_lastTarget from the current lock when nothing is remembered, then drops it
			// if it is no longer valid.
			if (m_lastTarget == null && CurrentTarget != null)
				m_lastTarget = CurrentTarget;
			if (m_lastTarget != null && !m_lastTarget.IsValidTarget)
				m_lastTarget = null;

			if (m_lastTarget != null)
			{
				double angle, distance, height;
				double angleDeg;
				Vector3D aimPosition;
				{
					angle = ComputeAngle(m_lastTarget, out aimPosition, out distance, out height);
					angleDeg = MathHelper.ToDegrees(angle);
					// Distance here is checked against the targeting component's detection
					// distance, while the per-frame handlers check it against UnlockingDistance.
					if (distance > m_targeting.GetDetectionDistance() || Math.Abs(angleDeg) > UnlockingAngle || height > UnlockingHeight)
					{
						return false;
					}
				}

				m_currentTarget = m_lastTarget;
				m_targetLockTime = MySession.Static.ElapsedGameTime;
				m_lastTarget = null;

				// The offsets are set to the current yaw error and to current pitch minus perfect
				// pitch. Because HeadPitch is later set to perfectPitch + offset.Y, the view keeps
				// its current orientation at the moment of locking.
				m_rotationOffset.X = angle;

				// Moves the detector's local position into world space to use as the aim origin.
				var localWorldPosition = (Vector3D)m_targeting.DetectorLocalPosition;
				MatrixD headMatrix = Entity.PositionComp.WorldMatrix;
				var worldPosition = Vector3D.Transform(ref localWorldPosition, ref headMatrix);
				var perfectPitch = GetPerfectPitch(worldPosition, m_currentTarget);
				m_rotationOffset.Y = m_movement.HeadPitch - perfectPitch;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the signed elevation angle, in radians, from aimOrigin to the target, measured
		/// against the plane through aimOrigin whose normal is the entity's up. Positive means
		/// above. For example, a target 1 m ahead and 1 m up gives acos(0.707), about pi/4.
		/// </summary>
		private float GetPerfectPitch(Vector3D aimOrigin, MyTargetLockableEntityComponent target)
		{
			if (target == null)
				return 0;

			var plane = new PlaneD(aimOrigin, Entity.PositionComp.WorldMatrix.Up);

			var targetPos = target.TargetingPosition;
			var targetSign = Math.Sign(plane.DistanceToPoint(targetPos));
			var projectedTarget = plane.ProjectPoint(ref targetPos) - aimOrigin;

			// A target almost straight above or below projects to nearly zero length, so the
			// result is plus or minus pi/2 instead of normalizing a zero vector.
			if (projectedTarget.LengthSquared() < 0.0000000001f)
				return Math.Sign(targetSign) * MathHelper.PiOver2;

			projectedTarget.Normalize();

			var direction = targetPos - aimOrigin;
			direction.Normalize();

			return (float)Math.Acos(Vector3D.Dot(direction, projectedTarget)) * Math.Sign(targetSign);
		}

		/// <summary>
		/// Picks the highest-scoring lockable entity among the detectable ones and returns null if
		/// none qualifies. When null is returned, the out values keep their initial defaults.
		/// </summary>
		private MyTargetLockableEntityComponent GetOptimalTarget(out Vector3D bestDirection, out double bestDistance, out double bestAngle)
		{
			MyTargetLockableEntityComponent result = null;
			bestDirection = Vector3D.Zero;
			bestDistance = double.MaxValue;
			bestAngle = UnlockingAngle;
			var bestHeight = UnlockingHeight;

			double bestPriority = 0;

			// Also prunes expired, closed and dead entries from the threat table.
			var highestThreat = GetHighestThreatTarget();
			ThreatEntry currentThreatEntry = null;
			if (CurrentTarget != null)
				m_threatTable.TryGetValue(CurrentTarget, out currentThreatEntry);

			foreach (var entity in m_targeting.DetectableEntities)
			{
				if (entity == Entity)
					continue;
				var lockable = entity.Get<MyTargetLockableEntityComponent>();
				var stats = entity.Get<MyEntityStatComponent>();

				if (lockable != null)
				{
					if (stats != null && stats.IsDead())
						continue;

					// With threat prioritization on, a candidate that has a threat entry is
					// skipped when its threat is below the highest threat, or not above the
					// current target's threat. Candidates without an entry are always scored.
					if (UseThreatTablePrioritization && highestThreat != null)
					{
						ThreatEntry entryToThreatLevel;
						if (m_threatTable.TryGetValue(lockable, out entryToThreatLevel) &&
						    (entryToThreatLevel.Threat < highestThreat.Threat ||
						     (currentThreatEntry != null && entryToThreatLevel.Threat <= currentThreatEntry.Threat)))
						{
							// Many entities (most?) have no threat level, so make sure we always evaluate them
							continue;
						}
					}


					double a;
					Vector3D dir;
					double distance, height;

					a = ComputeAngle(lockable, out dir, out distance, out height);
					var angleDeg = MathHelper.ToDegrees(a);

					// Score = (UnlockingDistance - distance) * (UnlockingAngle - |angle in
					// degrees|). With defaults 4 and 30, a target 2 m away at 10 degrees scores 2
					// * 20 = 40, 8 if it is a non-combatant, and 48000 if it is a hostile bot.
					var distancePriority = UnlockingDistance - distance;
					var anglePriority = UnlockingAngle - (Math.Abs(angleDeg));

					var priority = distancePriority * anglePriority;


					MyCombatComponent combatComponent = entity.Get<MyCombatComponent>();
					if (combatComponent == null || !combatComponent.WantsCombatMode)
					{
						// Make non-combatants lowest-priority-possible
						priority *= NonCombatantPriorityMultiplier;
					}

					// Make hostile targets more-likely to be the target than non-combatants, so we don't constantly switch to NPCs and people out of cone but close-by
					MyAgentBot bot = MyAIComponent.Static.Bots.GetBotFromEntity<MyAgentBot>(entity);
					if (bot != null)
					{
						if (bot.AgentDefinition.Alignment == BotAlignment.Hostility)
							priority *= HostileAIPriorityMultiplier;
					}

					// Within the cone, a target beyond UnlockingDistance scores zero or less and
					// can never beat bestPriority, which starts at 0. bestHeight is never updated,
					// so the height limit is always UnlockingHeight.
					if (Math.Abs(angleDeg) <= UnlockingAngle && height <= bestHeight && priority > bestPriority)
					{
						result = lockable;
						bestDirection = dir;
						bestDistance = distance;
						bestAngle = a;
						bestPriority = priority;
					}
				}
			}

			return result;
		}

		[FixedUpdate(false)]
		private void UpdateTargetLocking()
		{
			var angle = 0d;
			var newTarget = m_currentTarget;
			var currentTime = new TimeSpan();

			Vector3D bestDirection;
			double bestDistance;

			// Candidates are re-evaluated only once more than 100 ms have passed since the last
			// lock. This stops a fresh lock from being replaced at once.
			if (m_targetLockTime + TimeSpan.FromMilliseconds(100) < MySession.Static.ElapsedGameTime)
			{
				double bestAngle;
				var optimalTarget = GetOptimalTarget(out bestDirection, out bestDistance, out bestAngle);

				if (optimalTarget != null && newTarget != optimalTarget)
				{
					newTarget = optimalTarget;
					currentTime = MySession.Static.ElapsedGameTime;
					angle = bestAngle;
				}
			}

			if (newTarget != m_currentTarget)
			{
				if (newTarget == null)
				{
					m_currentTarget = null;
					m_targetLockTime = currentTime;

					m_rotationOffset.X = angle;
					m_rotationOffset.Y = 0;
				}
				else if (m_currentTarget != null)
				{
					if (m_selectedNewTarget != newTarget)
					{
						RemoveScheduledUpdate(ChangeTarget);
						m_selectedNewTarget = null;
					}

					double lockedHeight;
					ComputeAngle(m_currentTarget, out bestDirection, out bestDistance, out lockedHeight);
					
					m_selectedNewTarget = newTarget;

					AddScheduledCallback(ChangeTarget, TargetSwitchDelay);
				}
				else
				{
					m_currentTarget = newTarget;
					m_targetLockTime = currentTime;

					m_rotationOffset.X = angle;
					var localWorldPosition = (Vector3D)m_targeting.DetectorLocalPosition;
					MatrixD headMatrix = Entity.PositionComp.WorldMatrix;
					var worldPosition = Vector3D.Transform(ref localWorldPosition, ref headMatrix);
					var perfectPitch = GetPerfectPitch(worldPosition, m_currentTarget);
					m_rotationOffset.Y = m_movement.HeadPitch - perfectPitch;
				}
			}

			// Debug view: the box is green when the target is inside both the cone and the
			// distance and height limits, and the arrow is drawn only when it is within distance
			// and height.
			if (MyDebugDrawSettings.DEBUG_DRAW_SHOW_DAMAGE)
			{
				var drawTarget = CurrentTarget ?? m_lastTarget;

				if (drawTarget != null && Entity == MySession.Static.LocalCharacter)
				{
					double dist, height;
					var angle1 = ComputeAngle(drawTarget, out bestDirection, out dist, out height);
					bool inCone = Math.Abs(MathHelper.ToDegrees(angle1)) <= UnlockingAngle;
					bool inDistanceAndHeight = dist < UnlockingDistance && height <= UnlockingHeight;
					MyRenderProxy.DebugDrawAABB(drawTarget.Entity.PositionComp.WorldAABB, inCone && inDistanceAndHeight ? Color.Green : Color.Red, 1, 1, true);
					if (inDistanceAndHeight)
					{
						MyRenderProxy.DebugDrawArrow3D(Entity.PositionComp.WorldAABB.Center, drawTarget.Entity.PositionComp.WorldAABB.Center, inCone ? Color.Green : Color.Red);
					}
				}

				foreach (var threatEntity in m_threatTable.Values)
				{
					MyRenderProxy.DebugDrawText3D(threatEntity.Target.TargetingPosition, "Threat: " + threatEntity.Threat, Color.Red, 1, false);
				}
			}

			// Invalid targets are dropped here. m_lastTarget is kept, so a later TryEnsureTarget
			// can still try it.
			if (m_currentTarget == null || !m_currentTarget.IsValidTarget)
			{
				m_currentTarget = null;
				return;
			}

			// A dead target, or one that lost its lockable component, clears both the lock and the
			// remembered target.
			var stats = m_currentTarget.Entity.Get<MyEntityStatComponent>();
			// Lost i.e. died, or IsTarget changed internally because of e.g. a potted plant
			if ((stats != null && stats.IsDead()) || m_currentTarget.Entity.Get<MyTargetLockableEntityComponent>() == null)
			{
				m_lastTarget = null;
				m_currentTarget = null;
				return;
			}
		}

		[Update(false)]
		private void ChangeTarget(long deltaFrames)
		{
			// Runs after the switch delay. The pending candidate becomes current only if it is
			// still the optimal target; otherwise the switch is abandoned.
			if (m_selectedNewTarget == null)
				return;

			var tempPos = Vector3D.Zero;
			var dist = double.MaxValue;
			double angle = UnlockingAngle;
			var newtarget = GetOptimalTarget(out tempPos, out dist, out angle);

			if (newtarget != m_selectedNewTarget)
			{
				m_selectedNewTarget = null;
				return;
			}

			m_currentTarget = m_selectedNewTarget;
			m_selectedNewTarget = null;
			m_targetLockTime = MySession.Static.ElapsedGameTime;

			// Only the yaw offset is reset, to the new target's angle in radians. The pitch offset
			// carries over.
			m_rotationOffset.X = angle;
		}

		/// <summary>
		/// Raised by the owner or by the server for bots. Receiving peers apply the new direction
		/// and fire OnSwingDirectionChanged locally.
		/// </summary>
		[Event, Reliable, Broadcast, Server]
		void UpdateCurrentSwingDirection(long entityId, SwingDirection oldSwingDirection, SwingDirection newSwingDirection)
		{
			//We're doing prediction, don't update self from remote host.
			if (Entity == MySession.Static.LocalCharacter)
				return;

			// The local character computes its own direction in UpdateTargetingProperties, so
			// remote updates for it are ignored above.
			CurrentSwingDirection = newSwingDirection;
			if (OnSwingDirectionChanged != null)
				OnSwingDirectionChanged(this, oldSwingDirection, newSwingDirection);
		}

		[FixedUpdate(false)]
		private void UpdateTargetingProperties()
		{
			// We own, or we're an AI
			if (Entity == MySession.Static.LocalCharacter || (Sync.IsServer && MyAIComponent.Static.Bots.IsBot(Entity)))
			{
				var oldValue = CurrentSwingDirection;
				// Only the local owner, or the server for bots, computes the swing direction. It
				// is broadcast only when it changes, to keep network traffic to transitions.
				CurrentSwingDirection = ComputeSwingDirection(CurrentTarget);
				if (oldValue != CurrentSwingDirection)
				{
					if (OnSwingDirectionChanged != null)
						OnSwingDirectionChanged(this, oldValue, CurrentSwingDirection);
					MyMultiplayer.RaiseEvent(this, x => x.UpdateCurrentSwingDirection, Entity.EntityId, oldValue, CurrentSwingDirection);
				}
			}

			// Sound
			if (Entity == MySession.Static.LocalCharacter)
			{
				// The cue plays only when the lock goes from none to some target or back.
				// Switching between two targets plays nothing. This check must run before
				// m_lastReportedTarget is updated below.
				if ((m_lastReportedTarget == null && m_currentTarget != null) || (m_lastReportedTarget != null && m_currentTarget == null))
					PlaySound(m_currentTarget != null ? Definition.TargetLockedCue : Definition.TargetUnlockedCue);
			}

			// Change target
			if (Entity == MySession.Static.LocalCharacter || Sync.IsServer)
			{
				if (m_lastReportedTarget != m_currentTarget)
				{
					if (OnTargetChanged != null)
						OnTargetChanged(this, m_lastReportedTarget, m_currentTarget);
					m_lastReportedTarget = m_currentTarget;
				}
			}
		}

		/// <summary>
		/// Measures the target relative to the entity in the entity's horizontal plane. height is
		/// the absolute vertical separation, distance is the horizontal distance, and the angle is
		/// signed, positive to the right. Example: 3 m forward, 1 m right and 0.5 m up gives height
		/// 0.5, distance about 3.16 and angle about +18.4 degrees.
		/// </summary>
		private double ComputeAngle(MyTargetLockableEntityComponent to, out Vector3D direction, out double distance, out double height)
		{
			var entity = Entity;

			// Missing or closing entities return all zeros, which fall inside every unlock limit
			// checked by the callers.
			if (to == null || to.Entity == null || to.Entity.MarkedForClose || entity == null || entity.MarkedForClose)
			{
				direction = Vector3D.Forward;
				distance = 0;
				height = 0;
				return 0;
			}

			Vector3D from = entity.PositionComp.WorldAABB.Center;
			var to1 = to.TargetingPosition;

			var toDir = to1 - from;
			height = Vector3D.Dot(toDir, entity.WorldMatrix.Up);
			var planePoint = to1 - (height * entity.WorldMatrix.Up);
			height = Math.Abs(height);
			var planeDir = planePoint - from;

			direction = planeDir;
			// Normalize returns the length before normalizing, so it gives the horizontal distance
			// and the unit direction in one step.
			distance = direction.Normalize();

			// The clamp keeps rounding error from pushing the dot product outside acos's domain.
			var angle = Math.Acos(MathHelper.Clamp(Vector3D.Dot(entity.WorldMatrix.Forward, direction), -1, 1));

			if (Vector3D.Dot(direction, Entity.PositionComp.WorldMatrix.Right) < 0)
				angle = -angle;
			return angle;
		}

		/// <summary>
		/// Plays a cue for the player who controls this character. The local player plays it
		/// directly. The server forwards it to the controlling player's client. Any other peer does
		/// nothing, and null cues are ignored.
		/// </summary>
		private void PlaySound(MyCueId cue)
		{
			if (cue.IsNull)
				return;
			if(Entity == MySession.Static.LocalCharacter) // We're the player, play it ourselves
			{
				MyGuiAudio.PlaySound(cue);
			}
			else if (Sync.IsServer) // We're a server, play it for the client
			{
				MyPlayer controllingPlayer = MyPlayers.Static.GetControllingPlayer(Entity);
				if (controllingPlayer != null)
				{
					MyMultiplayer.RaiseEvent(this, x => x.PlaySound, cue.Hash.String, (EndpointId)controllingPlayer);
				}
			}
		}

		[Event, Reliable, Client]
		private void PlaySound(string soundId)
		{
			// Client side of the forwarded cue; it rebuilds the cue from its string id.
			MyGuiAudio.PlaySound(new MyCueId(soundId));
		}

		/// <summary>
		/// Threat accumulated against one target. The value decays to zero over 30 s after the last
		/// addition.
		/// </summary>
		private class ThreatEntry
		{
			public MyTargetLockableEntityComponent Target;
			public TimeSpan LastThreatAddition;

			public float Threat
			{
				get
				{
					var diff = MySession.Static.ElapsedGameTime - LastThreatAddition;

					const double falloffTime = 30;
					if (diff.TotalSeconds > falloffTime)
						return 0;

					var scale = (float)(diff.TotalSeconds / falloffTime);
					// scale runs from 0 just after an addition to 1 at 30 s, blending m_threat
					// down to 0 along a quadratic curve.
					return InterpolationEquationsF.Interpolate(InterpolationMethod.Quadratic, m_threat, 0, scale);
				}
			}

			private float m_threat;

			public ThreatEntry(MyTargetLockableEntityComponent target, float initialThreat = 0)
			{
				Target = target;
				LastThreatAddition = MySession.Static.ElapsedGameTime;
				m_threat = initialThreat;
			}

			public void AddThreat(float score)
			{
				// The already decayed value becomes the new base before adding, and the decay
				// clock restarts. For example, threat 10 that has partly decayed, plus 5, starts a
				// fresh 30 s decay from that sum.
				m_threat = Threat + score;
				LastThreatAddition = MySession.Static.ElapsedGameTime;
			}
		}

		/// <summary>
		/// Cheesy way of updating after the animation controller to compute attachment positions (e.g. weapons)
		/// </summary>
		[UpdateBefore(typeof(MyAnimationControllerComponent.AnimIkUpdateProxy))]
		class UpdateCharacterRotationProxy { }

		/// <summary>
		/// Cheesy way of updating after the camera
		/// </summary>
		[UpdateAfter(typeof(MyThirdPersonControllerComponent))]
		class RenderIndicatorProxy { }

		/// <summary>
		/// Threat per target, filled by AddThreat and pruned by GetHighestThreatTarget.
		/// </summary>
		private Dictionary<MyTargetLockableEntityComponent, ThreatEntry> m_threatTable = new Dictionary<MyTargetLockableEntityComponent, ThreatEntry>();

		/// <summary>
		/// Incremental threatbuildup mechanic used to quickly target a new potential target
		/// </summary>
		public void AddThreat(MyTargetLockableEntityComponent target, float threat)
		{
			// A null target or zero threat is ignored. A new entry starts at 0 and then receives
			// the threat.
			if (target == null || threat == 0)
				return;

			ThreatEntry entry = null;
			if (!m_threatTable.TryGetValue(target, out entry))
				entry = new ThreatEntry(target);

			entry.AddThreat(threat);

			m_threatTable[target] = entry;
		}

		/// <summary>
		/// Gets the target with the highest threat level
		/// </summary>
		private ThreatEntry GetHighestThreatTarget()
		{
			ThreatEntry highestThreatLevel = null;
			HashSet<MyTargetLockableEntityComponent> targetsToBeRemoved = new HashSet<MyTargetLockableEntityComponent>();

			foreach (var kv in m_threatTable)
			{
				if (kv.Value.Threat <= 0)
				{
					targetsToBeRemoved.Add(kv.Key);
				}
				else
				{
					if (kv.Value.Target.Entity == null || kv.Value.Target.Entity.MarkedForClose)
					{
						targetsToBeRemoved.Add(kv.Key);
						continue;
					}

					var stats = kv.Value.Target.Entity.Get<MyEntityStatComponent>();
					if (stats != null && stats.IsDead())
					{
						targetsToBeRemoved.Add(kv.Key);
						continue;
					}

					if (highestThreatLevel == null || kv.Value.Threat > highestThreatLevel.Threat)
						highestThreatLevel = kv.Value;
				}
			}

			foreach (var target in targetsToBeRemoved)
			{
				m_threatTable.Remove(target);
			}

			return highestThreatLevel;
		}

		/// <summary>
		/// While locked, pure sideways input (no forward or backward component) is rotated into a
		/// frame that faces the target and then back into the entity's local frame. Strafing then
		/// moves relative to the direction toward the target.
		/// </summary>
		private void m_movement_MovementIndicatorHandler(MyCharacterMovementComponent movementComp, ref Vector3 moveIndicator)
		{
			if (CurrentTarget == null || !CurrentTarget.IsValidTarget)
				return;

			// Client-only code, this shouldn't happen but validate anyway
			if (MySession.Static.LocalCharacter != Entity)
				return;

			if (!m_automaticLockingEnabled)
				return;

			if (moveIndicator.LengthSquared() == 0)
				return;

			// Any forward or backward input leaves the move vector untouched.
			if (Math.Abs(moveIndicator.Z) > 0.01)
				return;

			var pos = (Vector3)Entity.GetPosition();

			var targetDir = (Vector3)(CurrentTarget.Entity.GetPosition() - pos);
			var forward = targetDir;
			Vector3.Normalize(ref targetDir, out forward);

			var worldMatrix = Matrix.CreateWorld(pos, forward, (Vector3)Entity.WorldMatrix.Up);
			moveIndicator = Vector3.Transform(moveIndicator, worldMatrix);

			moveIndicator = Vector3.Transform(moveIndicator, Matrix.Invert((Matrix)Entity.WorldMatrix));
		}

		/// <summary>
		/// Accumulates vertical look input into the pitch offset at 0.0025 per unit, with the sign
		/// flipped. It runs whether or not a target is locked.
		/// </summary>
		private void m_movement_RotateHeadHandler(MyCharacterMovementComponent movementcomp, ref Vector2 rotationIndicator)
		{
			Vector2 indicator = -Vector2.Transpose(rotationIndicator);
			float rotateNormRatio = 0.0025f;
			Vector2D deltaRotation = indicator * rotateNormRatio;
			m_rotationOffset.Y += deltaRotation.Y;
		}

		/// <summary>
		/// While locked, this consumes the player's look input. The input is folded into the
		/// rotation offset, the lock is dropped if the target leaves range, and the raw rotation is
		/// replaced with a forced forward direction turning toward the target plus the yaw offset.
		/// </summary>
		private void m_movement_RotationIndicatorHandler(MyCharacterMovementComponent movementComp, ref Vector2 rotationIndicator, ref Vector3? forcedForward)
		{
			if (CurrentTarget == null || !CurrentTarget.IsValidTarget)
				return;

			// Client-only code, this shouldn't happen but validate anyway
			if (MySession.Static.LocalCharacter != Entity)
				return;

			if (!m_automaticLockingEnabled)
				return;

			var stats = m_currentTarget.Entity.Get<MyEntityStatComponent>();
			// Lost i.e. died, or IsTarget changed internally because of e.g. a potted plant
			if ((stats != null && stats.IsDead()) || m_currentTarget.Entity.Get<MyTargetLockableEntityComponent>() == null)
			{
				m_lastTarget = null;
				m_currentTarget = null;
				return;
			}

			// Near-zero input is snapped to exactly zero so tiny noise does not drift the offset.
			if (Vector2.IsZero(ref rotationIndicator))
			{
				rotationIndicator = Vector2.Zero;
			}

			Vector2 deltaRotation = -Vector2.Transpose(rotationIndicator);
			float rotateNormRatio = 0.0025f;
			Vector2D deltaRotationNorm = deltaRotation * rotateNormRatio;

			if (m_isBlocking)
			{
				// While blocking, the offset is eased and confined to an ellipse; otherwise it
				// accumulates without limit.
				HandleBlockingSoftBorder(ref m_rotationOffset, deltaRotationNorm);
			}
			else
			{
				m_rotationOffset += deltaRotationNorm;
			}

			Vector3D bestDirection;
			double distance, height;
			double bestAngle = MathHelper.ToDegrees(ComputeAngle(m_currentTarget, out bestDirection, out distance, out height));
			// Leaving distance, angle or height moves the target into m_lastTarget, so
			// TryEnsureTarget can restore it.
			if (distance > UnlockingDistance || Math.Abs(bestAngle) > UnlockingAngle || height > UnlockingHeight)
			{
				m_lastTarget = m_currentTarget;
				m_currentTarget = null;
				return;
			}

			var currentRotation = QuaternionD.CreateFromRotationMatrix(Entity.PositionComp.WorldMatrix);

			var targetRotation = QuaternionD.CreateFromForwardUp(bestDirection, Entity.PositionComp.WorldMatrix.Up);
			targetRotation *= QuaternionD.CreateFromAxisAngle(Vector3D.Up, m_rotationOffset.X);

			// Each call turns the facing InterpolateRate of the way toward the target direction,
			// with the yaw offset applied about local up.
			var newRotation = MatrixD.CreateFromQuaternion(QuaternionD.Slerp(currentRotation, targetRotation, InterpolateRate));
			newRotation.Translation = Entity.PositionComp.WorldMatrix.Translation;

			// The rotation input is cleared so the movement component applies only the forced
			// forward.
			rotationIndicator = Vector2.Zero;
			forcedForward = (Vector3)newRotation.Forward;
		}

		/// <summary>
		/// Eases the offset as it nears the ellipse edge and then clamps it to the ellipse.
		/// Half-axes are UnlockingAngle * 0.9 horizontally and * 0.75 vertically; with 30 degrees,
		/// that is 27 and 22.5 degrees.
		/// </summary>
		private void HandleBlockingSoftBorder(ref Vector2D rotationOffset, Vector2D deltaRotation)
		{
			double maxAngleX = MathHelper.ToRadians(UnlockingAngle) * BlockingMaxAngleMultiplierX;
			double maxAngleY = MathHelper.ToRadians(UnlockingAngle) * BlockingMaxAngleMultiplierY;

			double multX = 1;
			double multY = 1;

			//increase even more the sticking feel with a power curve
			double absRatioX = Math.Sign(deltaRotation.X) * rotationOffset.X / maxAngleX;
			absRatioX = MathHelper.Clamp(absRatioX, 0, 1);
			multX = 1 - (absRatioX * absRatioX);

			double absRatioY = Math.Sign(deltaRotation.Y) * rotationOffset.Y / maxAngleY;
			absRatioY = MathHelper.Clamp(absRatioY, 0, 1);
			multY = 1 - (absRatioY * absRatioY);

			rotationOffset.X += deltaRotation.X * multX;
			rotationOffset.Y += deltaRotation.Y * multY;

			//normalize
			rotationOffset.X /= maxAngleX;
			rotationOffset.Y /= maxAngleY;

			if (rotationOffset.LengthSquared() > 1)
			{
				//clamp to circle
				rotationOffset.Normalize();
			}

			//restore
			rotationOffset.X *= maxAngleX;
			rotationOffset.Y *= maxAngleY;
		}

		/// <summary>
		/// After physics, the entity orientation is turned toward the target while its translation
		/// is kept. The head pitch is then set to the perfect pitch plus the pitch offset.
		/// </summary>
		void m_movement_OnPostProcessPhysicalMovement(MyCharacterMovementComponent movementComp, ref MatrixD transform)
		{
			if (CurrentTarget == null || !CurrentTarget.IsValidTarget)
				return;

			// Client-only code, this shouldn't happen but validate anyway
			if (MySession.Static.LocalCharacter != Entity)
				return;

			if (!m_automaticLockingEnabled)
				return;

			Vector3D dir = Vector3D.Zero;

			double distance, height;
			var bestAngle = MathHelper.ToDegrees(ComputeAngle(m_currentTarget, out dir, out distance, out height));
			if (distance > UnlockingDistance || Math.Abs(bestAngle) > UnlockingAngle || height > UnlockingHeight)
			{
				m_lastTarget = m_currentTarget;
				m_currentTarget = null;
				return;
			}

			var currentRotation = Quaternion.CreateFromRotationMatrix(Entity.PositionComp.WorldMatrix);

			var targetRotation = Quaternion.CreateFromForwardUp((Vector3)dir, (Vector3)Entity.PositionComp.WorldMatrix.Up);
			targetRotation *= Quaternion.CreateFromAxisAngle(Vector3.Up, (float)m_rotationOffset.X);

			var newRotation = Quaternion.Slerp(currentRotation, targetRotation, InterpolateRate);

			var translation = transform.Translation;
			transform = MatrixD.CreateTranslationOrientation(ref translation, ref newRotation);

			// The detector position is seeded on first use, then moved 20% toward the current
			// value on each call, smoothing the pitch origin.
			if (m_lastDetectorLocalPosition == null)
			{
				m_lastDetectorLocalPosition = m_targeting.DetectorLocalPosition;
			}
			else
			{
				m_lastDetectorLocalPosition = Vector3.Lerp(m_lastDetectorLocalPosition.Value, m_targeting.DetectorLocalPosition, 0.2f);
			}

			var sourcePos = (Vector3D)m_lastDetectorLocalPosition.Value;
			var worldPosition = Vector3D.Transform(ref sourcePos, ref transform);
			var perfectPitch = GetPerfectPitch(worldPosition, CurrentTarget);

			m_movement.HeadPitch = perfectPitch + (float)m_rotationOffset.Y;
		}

		/// <summary>
		/// Chooses which way a swing goes. It returns Forward when the target appears within the
		/// aim angle of view center. Otherwise the sign of the yaw offset beyond a 1 degree margin
		/// decides Right or Left.
		/// </summary>
		private SwingDirection ComputeSwingDirection(MyTargetLockableEntityComponent target)
		{
			if (target == null || !target.IsValidTarget)
			{
				return SwingDirection.None;
			}

			var yaw = (float)m_rotationOffset.X;

			var view = MyCameraComponent.ActiveCamera.GetViewMatrix();

			// The target is transformed into camera view space; Atan2 of its negated X and Y gives
			// its angle around the view center.
			var pos2 = Vector4D.Transform(new Vector4D(CurrentTarget.TargetingPosition, 1), view);
			pos2 /= pos2.W;

			var angleFromCenterToTarget = Math.Atan2(-pos2.X, -pos2.Y);

			const float RotationError = 1;
			float RotationErrorRad = MathHelper.ToRadians(RotationError);

			// The aim angle, compared in radians, is reduced by the 1 degree margin but never
			// falls below that margin.
			var aimRotation = Math.Max(Definition.AimDirectionAngle - RotationErrorRad, RotationErrorRad);
			if (Math.Abs(angleFromCenterToTarget) < aimRotation)
			{
				return SwingDirection.Forward;
			}

			if (yaw > RotationErrorRad)
				return SwingDirection.Right;
			if (yaw < -RotationErrorRad)
				return SwingDirection.Left;

			// Inside the 1 degree dead zone the previous direction is kept, so small yaw jitter
			// does not flip sides.
			return CurrentSwingDirection;
		}

		/// <summary>
		/// Null until the first post-physics update seeds it.
		/// </summary>
		private Vector3? m_lastDetectorLocalPosition;
	}
}
