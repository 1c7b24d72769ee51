/*
 * Reads the persistence viewer settings from a builder and writes them back to one. The settings
 * are a minimum ballistic speed with its square, an extension time, a sleep flag, two camera
 * ranges and a set of hashed tags.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders.Definitions.Session;
using VRage.Components.Session;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRage.Logging;
using VRage.Utils;

namespace Medieval.Definitions.Session
{
	[MyDefinitionType(typeof(MyObjectBuilder_PersistenceViewersDefinition))]
	public class MyPersistenceViewersDefinition : MySessionComponentDefinition
	{
		public HashSet<MyStringHash> Tags;
		public double BallisticSpeed { get; private set; }
		public double BallisticSpeedSq { get; private set; }
		public float ExtensionTime { get; private set; }
		public bool RemoveViewOnSleep { get; private set; }
		public int CameraRange;
		public int CameraRange0;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var ob = (MyObjectBuilder_PersistenceViewersDefinition) builder;

			BallisticSpeed = ob.MinBallisticSpeed;
			// The speed is squared once here so it can be compared against squared speeds without
			// a square root. A speed of 20 gives 400.
			BallisticSpeedSq = BallisticSpeed * BallisticSpeed;
			ExtensionTime = ob.ExtensionTime;
			RemoveViewOnSleep = ob.RemoveViewOnSleep;
			// Tags are hashed into a set, so duplicates collapse to one entry.
			Tags = new HashSet<MyStringHash>(ob.Tags.Select(MyStringHash.GetOrCompute));
			CameraRange = ob.CameraRange;
			CameraRange0 = ob.CameraRange0;
		}

		/// <summary>
		/// Only the plain speed is written, and Init rebuilds its square. Tags come back as strings
		/// from their hashes, one per distinct tag, in set order.
		/// </summary>
		public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
		{
			var ob = (MyObjectBuilder_PersistenceViewersDefinition) base.GetObjectBuilder();
			ob.MinBallisticSpeed = BallisticSpeed;
			ob.ExtensionTime = ExtensionTime;
			ob.RemoveViewOnSleep = RemoveViewOnSleep;
			ob.Tags = Tags.Select(x => x.ToString()).ToList();
			ob.CameraRange = CameraRange;
			ob.CameraRange0 = CameraRange0;

			return ob;
		}
	}
}
