/*
 * Loads a facade that changes how matching inventory items look and behave: a tag, an optional
 * model and physical material, a local offset transform, visibility, and a map from caught to
 * raised event names. Init fills the match set and the event map. MatchesItemDefinition later uses
 * the match set together with Blacklist to decide whether an item gets the facade.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Definitions.Inventory;
using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;

using VRageMath;
using Medieval.ObjectBuilders.Definitions.Items;

namespace Medieval.Definitions.Inventory
{
	[MyDefinitionType(typeof(MyObjectBuilder_ItemFacadeDefinition))]
	public class MyItemFacadeDefinition : MyDefinitionBase
	{
		/// <summary>
		/// Tag associated with the facade we are applying.
		/// </summary>
		public MyStringHash Tag { get; private set; }

		/// <summary>
		/// .mwm used to apply facade, if null, no visual change!
		/// </summary>
		public string Model { get; private set; }

		/// <summary>
		/// Stays null unless the builder gives a non-blank material name.
		/// </summary>
		public MyStringHash? PhysicalMaterial { get; private set; }

		public IReadOnlyCollection<MyDefinitionId> Matches { get { return m_matches; } }

        /// <summary>If true all items in the set matches will be excluded from the facade</summary>   
        public bool Blacklist { get; private set; }

		/// <summary>
		/// Apply offset from the transform of the item it is connected to.
		/// </summary>
		public MatrixD Offset { get; private set; }

        /// <summary>
        /// Copied as given, so null means the builder left visibility unspecified.
        /// </summary>
        public bool? Visible { get; private set; }

		public IReadOnlyDictionary<string, string> EventMapping
		{
			get { return m_eventMapping; }
		}

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_ItemFacadeDefinition)builder;

            Tag = MyStringHash.GetOrCompute(ob.Tag);

            Model = ob.Model;

            if (!String.IsNullOrWhiteSpace(ob.PhysicalMaterial))
                PhysicalMaterial = MyStringHash.GetOrCompute(ob.PhysicalMaterial);

            Vector3D position = Vector3D.Zero;
            if(ob.Offset.HasValue == true)
            {
                position = ob.Offset.Value;
            }

            Quaternion rotation = Quaternion.Identity;
			if(ob.Rotation.HasValue == true)
			{
				// Rotation is given in degrees as yaw, pitch and roll in X, Y and Z. For example,
				// (90, 0, 0) becomes a yaw of pi/2 radians.
				rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(ob.Rotation.Value.X), MathHelper.ToRadians(ob.Rotation.Value.Y), MathHelper.ToRadians(ob.Rotation.Value.Z));
			}

            // When neither offset nor rotation is set, this is the identity matrix.
            Offset = MatrixD.CreateTranslationOrientation(ref position, ref rotation);

			// Clearing first keeps entries from a previous Init out of the set, and duplicate ids
			// collapse in the HashSet.
			m_matches.Clear();
			if (ob.Matches != null)
				foreach (VRage.ObjectBuilders.Definitions.Inventory.DefinitionTagId tagId in ob.Matches)
					m_matches.Add(tagId);

            Visible = ob.Visible;
            Blacklist = ob.Blacklist ?? false;

			m_eventMapping.Clear();
			if (ob.FacadeEvents != null)
			{
				foreach (MyObjectBuilder_ItemFacadeDefinition.FacadeEvent item in ob.FacadeEvents)
				{
					// The indexer lets a repeated caught event replace earlier entries, so the
					// last mapping wins.
					m_eventMapping[item.CaughtEvent] = item.RaisedEvent;
				}
			}
        }

        /// <summary>
        /// Checks an exact id match first, then any tag entries against the item's tags. A hit
        /// returns the opposite of Blacklist, and no hit returns Blacklist. For example, with
        /// Blacklist false and a match set holding only the Metal item tag, an item tagged Metal
        /// gets true and an untagged item gets false. With Blacklist true both answers flip, and an
        /// empty set returns Blacklist.
        /// </summary>
        public bool MatchesItemDefinition(MyInventoryItemDefinition itemDefinition)
        {
            if(m_matches.Contains(itemDefinition.Id))
                return Blacklist == false;

            foreach(MyDefinitionId id in m_matches)
            {
                // Only tag definition ids are compared by subtype here. Other ids matter only
                // through the exact-match check above.
                if(id.TypeId != typeof(MyObjectBuilder_ItemTagDefinition))
                    continue;

                if(itemDefinition.Tags != null && itemDefinition.Tags.Contains(id.SubtypeId))
                    return Blacklist == false;
            }

            return Blacklist == true;
        }

		private HashSet<MyDefinitionId> m_matches = new HashSet<MyDefinitionId>();

		private Dictionary<string, string> m_eventMapping = new Dictionary<string, string>();
    }
}
