/*
 * Session component that owns every live projectile. Add builds a projectile owned by the firing
 * weapon, starts it and keeps it in the list. After each simulation step every projectile is
 * updated and dropped once its update reports it is finished. Static points to the loaded instance
 * between LoadData and UnloadData.
 */
using System.Collections.Generic;
using Sandbox.Definitions;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRageMath;

namespace Medieval.GameSystems.Combat
{
	[MySessionComponentDescriptor(MyUpdateOrder.AfterSimulation)]
	public class MyProjectiles : MySessionComponentBase
	{
		public static MyProjectiles Static { get; set; }

		private readonly List<MyProjectile> m_projectiles = new List<MyProjectile>();

		public override void LoadData() => Static = this;

		protected override void UnloadData() => Static = null;

		/// <summary>
		/// RemoveAll calls Update once per projectile per frame, and a false return removes that
		/// projectile.
		/// </summary>
		public override void UpdateAfterSimulation() => m_projectiles.RemoveAll(projectile => !projectile.Update());

		public void Add(MyProjectileAmmoDefinition ammoDefinition, Vector3D origin, Vector3 directionNormalized, MyEntity weapon, MyEntity ignoreEntity, Vector3 additionalVelocity)
		{
			var projectile = new MyProjectile { OwnerEntity = weapon, OwnerEntityAbsolute = weapon };
			projectile.Start(ammoDefinition, ignoreEntity, origin, directionNormalized, weapon, additionalVelocity);
			m_projectiles.Add(projectile);
		}
	}
}
