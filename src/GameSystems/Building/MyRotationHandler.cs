/*
 * Drives the orientation of the placement preview as a chain of rotation steps that animate one
 * after another. Init stores the placer definition and resets to a random start pose.
 * HandleRotation turns a camera-relative input axis into a grid-local axis and builds a target
 * orientation on top of the last added step. Add makes that step current when idle or queues it
 * otherwise. Update, called once per frame with the previous frame's game time, advances the
 * current step, eases between its start and end with a slerp, and moves to the next queued step
 * when one finishes.
 */
using System;
using System.Collections.Generic;
using VRage.Audio;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.SessionComponents.Clipboard;
using Sandbox.Game.World;
using Medieval.Definitions.GameSystems.Building;
using Medieval.ObjectBuilders.Definitions.Block;
using VRage.Entities.Gravity;
using VRage.Input;
using VRage.Library.Utils;
using VRageMath;
namespace Medieval.GameSystems.Building;

internal class MyRotationHandler
{
	internal struct RotationStep
	{
		internal MatrixD EndOrientation;

		internal MatrixD StartOrientation;

		internal double AnimationTime;
	}

	/// <summary>
	/// Steps waiting behind the current one; Update takes them in first-in, first-out order.
	/// </summary>
	private readonly Queue<RotationStep> m_animationSteps = new Queue<RotationStep>();

	/// <summary>
	/// Seconds spent in the current step; set back to zero when a step finishes and by Reset.
	/// </summary>
	private double m_currentAnimationTime;

	private RotationStep m_currentRotationStep;

	/// <summary>
	/// The step added most recently, current or queued; new rotations build on its EndOrientation,
	/// so successive inputs stack onto the final target rather than onto the pose shown
	/// mid-animation.
	/// </summary>
	private RotationStep m_lastRotationStep;

	private MyGridPlacerDefinition m_gridPlacerDefinition;

	private static MyCueId RotateBlockCue = new MyCueId("HudRotateBlock");

	/// <summary>
	/// Quarter turns of 0, 90, 180 and 270 degrees in radians, indexed by a random value from 0 to
	/// 3.
	/// </summary>
	private static float[] RandomRotations = new float[4] { 0f, (float)Math.PI / 2f, (float)Math.PI, (float)Math.PI * 1.5f };

	/// <summary>
	/// A step with zero time counts as not animating, so instant steps and finished steps both
	/// report false.
	/// </summary>
	public bool IsAnimating
	{
		get
		{
			if (m_currentRotationStep.AnimationTime > 0.0)
			{
				return m_currentAnimationTime < m_currentRotationStep.AnimationTime;
			}
			return false;
		}
	}

	public MatrixD CurrentRotationMatrix { get; private set; }

	public RotationStep CurrentRotationStep => m_currentRotationStep;

	public RotationStep LastRotationStep => m_lastRotationStep;

	/// <summary>
	/// Must run before HandleRotation, which reads the stored definition for rotation speed and
	/// time.
	/// </summary>
	public void Init(MyGridPlacerDefinition gridPlacerDefinition, MyBuildingState buildingState)
	{
		m_gridPlacerDefinition = gridPlacerDefinition;
		Reset(GenerateRandomRotation(buildingState));
	}

	public void Add(MatrixD startOrientation, MatrixD endOrientation, double animationTimeS)
	{
		RotationStep newStep = new RotationStep
		{
			StartOrientation = startOrientation,
			EndOrientation = endOrientation,
			AnimationTime = animationTimeS
		};
		// When idle, the new step replaces the current one at once; a step with zero time then
		// shows its end pose on the next Update without animating.
		if (!IsAnimating)
		{
			m_currentRotationStep = newStep;
		}
		else
		{
			m_animationSteps.Enqueue(newStep);
		}
		m_lastRotationStep = newStep;
	}

	public void Update(TimeSpan lastElapsedGameTime)
	{
		// Starting from the end pose means an idle handler always shows the final orientation.
		CurrentRotationMatrix = m_currentRotationStep.EndOrientation;
		if (!IsAnimating)
		{
			return;
		}
		if (m_currentRotationStep.AnimationTime > 0.0)
		{
			// The frame delta is the session's game time minus the value passed in; for example
			// 10.50 s minus 10.48 s adds 0.02 s, so callers must pass the game time of the
			// previous update.
			m_currentAnimationTime += MySession.Static.ElapsedGameTime.TotalSeconds - lastElapsedGameTime.TotalSeconds;
			double progress = m_currentAnimationTime / m_currentRotationStep.AnimationTime;
			progress = MathHelper.Clamp(progress, 0.0, 1.0);
			// Squaring eases in: halfway through the step time the slerp factor is 0.25, and it
			// reaches 1 only at the end.
			progress = Math.Pow(progress, 2.0);
			CurrentRotationMatrix = MatrixD.Slerp(m_currentRotationStep.StartOrientation, m_currentRotationStep.EndOrientation, (float)progress);
			MatrixD.Orthogonalize(CurrentRotationMatrix);
			if (progress >= 1.0)
			{
				// Zeroing the step time ends the animation; a queued step, if there is one,
				// becomes current and starts from zero time on the next Update.
				m_currentRotationStep.AnimationTime = 0.0;
				m_currentAnimationTime = 0.0;
				if (m_animationSteps.TryDequeue(out var rotationStep))
				{
					m_currentRotationStep = rotationStep;
				}
			}
		}
	}

	/// <summary>
	/// Jumps straight to the given pose, drops queued steps, and makes it the last step so the next
	/// rotation chains from it.
	/// </summary>
	public void Reset(MatrixD resetOrientation)
	{
		CurrentRotationMatrix = resetOrientation;
		m_currentRotationStep = new RotationStep
		{
			EndOrientation = resetOrientation,
			StartOrientation = resetOrientation,
			AnimationTime = 0.0
		};
		m_lastRotationStep = m_currentRotationStep;
		m_currentAnimationTime = 0.0;
		m_animationSteps.Clear();
	}

	/// <summary>
	/// Ignores input while a step is animating, so in aligned mode a held key yields one 90-degree
	/// turn per AlignedModeRotationTime.
	/// </summary>
	public void HandleRotation(VRage.Input.Input.MyInputStateFlags flags, MyRotationAxes rotationAxis, MyBuildingState buildingState, TimeSpan lastElapsedGameTime)
	{
		if (IsAnimating)
		{
			return;
		}
		MatrixD worldMatrix = MySector.ActiveCamera.GetWorldMatrix();
		Vector3D right = worldMatrix.Right;
		VRageMath.Vector3 gravityUp = -MyGravityProviderSystem.CalculateNaturalGravityInPoint(worldMatrix.Translation, true);
		// Builds a view frame with gravity as up and the camera's right-hand side, then expresses
		// it in the first ghost grid's local space; that grid must exist.
		MatrixD viewInGrid = MatrixD.CreateWorld(Vector3D.Zero, gravityUp, Vector3D.Cross(right, gravityUp)) * buildingState.FirstGhostGrid.PositionComp.WorldMatrixInvScaled;
		Vector3D dominantAxis;
		// DominantAxisProjection keeps the largest component, snapping the view axis to the
		// nearest grid axis; the sign flip covers the opposite direction.
		if (rotationAxis == MyRotationAxes.Left || rotationAxis == MyRotationAxes.Right)
		{
			dominantAxis = Vector3D.DominantAxisProjection(viewInGrid.Right);
			dominantAxis.Normalize();
			if (rotationAxis == MyRotationAxes.Left)
			{
				dominantAxis *= -1.0;
			}
		}
		else if (rotationAxis == MyRotationAxes.Backward || rotationAxis == MyRotationAxes.Forward)
		{
			dominantAxis = Vector3D.DominantAxisProjection(viewInGrid.Forward);
			dominantAxis.Normalize();
			if (rotationAxis == MyRotationAxes.Forward)
			{
				dominantAxis *= -1.0;
			}
		}
		else
		{
			dominantAxis = Vector3D.DominantAxisProjection(viewInGrid.Up);
			dominantAxis.Normalize();
			if (rotationAxis == MyRotationAxes.Down)
			{
				dominantAxis *= -1.0;
			}
		}
		// Renames the input by the grid axis it landed on: X gives Right or Left, Y Forward or
		// Backward, Z Down or Up. Example: Right with the camera's right along grid -Y gives
		// (0,-1,0), so Backward, a positive turn about Y.
		rotationAxis = ((dominantAxis.X > 0.0) ? MyRotationAxes.Right : ((dominantAxis.X < 0.0) ? MyRotationAxes.Left : rotationAxis));
		rotationAxis = ((dominantAxis.Y > 0.0) ? MyRotationAxes.Forward : ((dominantAxis.Y < 0.0) ? MyRotationAxes.Backward : rotationAxis));
		rotationAxis = ((dominantAxis.Z > 0.0) ? MyRotationAxes.Down : ((dominantAxis.Z < 0.0) ? MyRotationAxes.Up : rotationAxis));
		bool allowFreeRotation = (flags & VRage.Input.Input.MyInputStateFlags.AllowFreeRotation) != 0;
		// In aligned mode a turn needs the free-rotation flag; without it the axis is worked out
		// but no step is added.
		if (buildingState.Snap && !allowFreeRotation)
		{
			return;
		}
		if (buildingState.Snap & allowFreeRotation)
		{
			MyGuiAudio.PlaySound(RotateBlockCue);
		}
		MatrixD rotation = MatrixD.Identity;
		double animationTimeS;
		double angleDegrees = 90.0;
		// Free mode turns by speed times frame seconds, for example 120 deg/s over 0.016 s gives
		// 1.92 degrees, animated over that same span; aligned mode turns a fixed 90 degrees over
		// AlignedModeRotationTime.
		if (!buildingState.Snap)
		{
			double elapsedSeconds = MySession.Static.ElapsedGameTime.TotalSeconds - lastElapsedGameTime.TotalSeconds;
			angleDegrees = m_gridPlacerDefinition.FreeModeRotationSpeed * elapsedSeconds;
			animationTimeS = elapsedSeconds;
		}
		else
		{
			animationTimeS = m_gridPlacerDefinition.AlignedModeRotationTime;
		}
		// Each case returns without adding a step when the rotation mode does not allow that axis;
		// otherwise the turn is composed with the last step's end pose.
		switch (rotationAxis)
		{
		case MyRotationAxes.Left:
			if ((buildingState.GetRotationMode() & MyRotationMode.X) == 0)
			{
				return;
			}
			rotation = MatrixD.CreateRotationX(MathHelper.ToRadians(angleDegrees)) * LastRotationStep.EndOrientation;
			break;
		case MyRotationAxes.Right:
			if ((buildingState.GetRotationMode() & MyRotationMode.X) == 0)
			{
				return;
			}
			rotation = MatrixD.CreateRotationX(MathHelper.ToRadians(0.0 - angleDegrees)) * LastRotationStep.EndOrientation;
			break;
		case MyRotationAxes.Backward:
			if ((buildingState.GetRotationMode() & MyRotationMode.Y) == 0)
			{
				return;
			}
			rotation = MatrixD.CreateRotationY(MathHelper.ToRadians(angleDegrees)) * LastRotationStep.EndOrientation;
			break;
		case MyRotationAxes.Forward:
			if ((buildingState.GetRotationMode() & MyRotationMode.Y) == 0)
			{
				return;
			}
			rotation = MatrixD.CreateRotationY(MathHelper.ToRadians(0.0 - angleDegrees)) * LastRotationStep.EndOrientation;
			break;
		case MyRotationAxes.Up:
			if ((buildingState.GetRotationMode() & MyRotationMode.Z) == 0)
			{
				return;
			}
			rotation = MatrixD.CreateRotationZ(MathHelper.ToRadians(angleDegrees)) * LastRotationStep.EndOrientation;
			break;
		case MyRotationAxes.Down:
			if ((buildingState.GetRotationMode() & MyRotationMode.Z) == 0)
			{
				return;
			}
			rotation = MatrixD.CreateRotationZ(MathHelper.ToRadians(0.0 - angleDegrees)) * LastRotationStep.EndOrientation;
			break;
		}
		MatrixD.Orthogonalize(rotation);
		Add(LastRotationStep.EndOrientation, rotation, animationTimeS);
	}

	/// <summary>
	/// For each of RandomX, RandomY and RandomZ that is enabled, applies a random quarter turn
	/// about that axis; with none enabled the result is identity.
	/// </summary>
	public MatrixD GenerateRandomRotation(MyBuildingState buildingState, bool ignoreSnap = false)
	{
		MatrixD rotation = MatrixD.Identity;
		if ((buildingState.GetRotationMode(ignoreSnap) & MyRotationMode.RandomX) != 0)
		{
			int turnX = MyRandom.Instance.Next(0, 4);
			rotation *= MatrixD.CreateRotationX(RandomRotations[turnX]);
		}
		if ((buildingState.GetRotationMode(ignoreSnap) & MyRotationMode.RandomY) != 0)
		{
			int turnY = MyRandom.Instance.Next(0, 4);
			rotation *= MatrixD.CreateRotationY(RandomRotations[turnY]);
		}
		if ((buildingState.GetRotationMode(ignoreSnap) & MyRotationMode.RandomZ) != 0)
		{
			int turnZ = MyRandom.Instance.Next(0, 4);
			rotation *= MatrixD.CreateRotationZ(RandomRotations[turnZ]);
		}
		MatrixD.Orthogonalize(rotation);
		return rotation;
	}
}
