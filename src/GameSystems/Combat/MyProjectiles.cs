using System.Collections.Generic;
using Sandbox.Definitions;
using VRage.Game.Entity;
using VRageMath;

namespace Medieval.GameSystems.Combat
{
	public class MyProjectiles
	{
		public static MyProjectiles Static { get; set; }

		private readonly List<MyProjectile> m_projectiles = new List<MyProjectile>();

		public void Add(MyProjectileAmmoDefinition ammoDefinition, Vector3D origin, Vector3 directionNormalized, MyEntity weapon, MyEntity ignoreEntity, Vector3 additionalVelocity)
		{
			var projectile = new MyProjectile();
			projectile.Start(ammoDefinition, ignoreEntity, origin, directionNormalized, weapon, additionalVelocity);
			m_projectiles.Add(projectile);
		}
	}
}
