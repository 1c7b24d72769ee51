/*
 * Builds a world from a saved world stored under the game's content folder. Init must run before
 * Apply, because it sets the folder that Apply reads. Apply loads the checkpoint and sector, runs
 * the session compatibility fixes, copies the save files into the session, then loads the sector's
 * entities into the scene and finally calls an overridable hook.
 */
using System;
using System.IO;
using System.Linq;
using Medieval.ObjectBuilders;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Engine.Multiplayer;
using Sandbox.Engine.Networking;
using Sandbox.Engine.Voxels;
using Sandbox.Engine.Voxels.Planet;
using Sandbox.Game;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Noise;
using VRage.Session;
using VRageMath;

namespace Medieval.World
{
	[MyWorldGenerator.OperationType(typeof(MyObjectBuilder_WorldGeneratorOperation_WorldFromSave))]
	class MyOperationWorldFromSave : MyWorldGeneratorOperationBase
	{
		/// <summary>
		/// Folder relative to the content path; Init reads it from the builder and GetObjectBuilder
		/// writes it back.
		/// </summary>
		private string m_prefabDir;

		public override void Apply(VRage.Session.MySession session)
		{
			string path = Path.Combine(MyFileSystem.ContentPath, m_prefabDir);
			ulong worldSize;
			var checkpoint = MyLocalCache.LoadCheckpoint(path, out worldSize);
			var sector = MyLocalCache.LoadSector(path, checkpoint.CurrentSector, out worldSize);
			var scene = session.Scene;

			// The compatibility fixes run on the loaded builders before identities or entities are
			// created from them.
			MySandboxGame.Static.SessionCompatHelper.FixSessionObjectBuilders(checkpoint, sector, session);

			// Init identities
			if (Sync.IsServer)
				MyIdentities.Static.Init(checkpoint.IdentityCollection);

			// Every file in the saved folder is copied into the session's data path before the
			// persistence component is reloaded.
			MyFileSystem.CopyAll(path, session.DataPath);

			var infPersistence = session.Components.Get<Medieval.World.Persistence.MyInfiniteWorldPersistence>();
			infPersistence?.Reload();

			var step = Sandbox.Game.World.MySession.Static.Loading.GetProgressStep(VRage.Session.MyLoadingProgressStep.LoadingSteps.OBJECT_PROCESSING);
			step.Start(sector.SectorObjects.Count);
			for (int i = 0; i < sector.SectorObjects.Count; i++)
			{
				step.Update(i);
				var eb = sector.SectorObjects[i];
				// Character builders are skipped and never added to the scene.
				if (eb is MyObjectBuilder_Character)
					continue;
				scene.LoadEntity(eb);
			}
			step.FinishStep();

			AfterWorldGenerated(checkpoint, sector);
		}

		public override void Init(VRage.Game.MyObjectBuilder_WorldGeneratorOperation builder)
		{
			base.Init(builder);
			MyObjectBuilder_WorldGeneratorOperation_WorldFromSave obWorldSaveParams = builder as MyObjectBuilder_WorldGeneratorOperation_WorldFromSave;
			m_prefabDir = obWorldSaveParams.PrefabDirectory;
		}

		public override VRage.Game.MyObjectBuilder_WorldGeneratorOperation GetObjectBuilder()
		{
			MyObjectBuilder_WorldGeneratorOperation_WorldFromSave ob = base.GetObjectBuilder() as MyObjectBuilder_WorldGeneratorOperation_WorldFromSave;
			ob.PrefabDirectory = m_prefabDir;
			return ob;
		}

		/// <summary>
		/// Runs last, after every non-character entity is loaded; the base version does nothing.
		/// </summary>
		protected virtual void AfterWorldGenerated(VRage.Game.MyObjectBuilder_Checkpoint checkpoint, VRage.Game.MyObjectBuilder_Sector sector)
		{ }
	}
}
