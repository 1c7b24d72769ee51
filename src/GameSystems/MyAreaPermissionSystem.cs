/*
 * Decides whether an identity may use a permission at a world position. It finds the area at that
 * position through MyAreaOwnershipSystem. It then weighs the area's access list, its permission
 * overrides and the default permission set against the diplomatic status between the identity and
 * the area's owner. Every public overload reduces its entity or character arguments to an identity
 * ID and a position, then calls the private integer-ID check. Static is set in Init and cleared in
 * UnloadData, so it can only be used while the session component is loaded.
 */
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game;
using Medieval.GameSystems.Factions;
using Medieval.ObjectBuilders.Components;
using VRage.Utils;
using VRageMath;
using Medieval.Constants;
using Medieval.Definitions;
using Sandbox.Game.World;

namespace Medieval.GameSystems
{
	/// <summary>
	/// System that defines whether an identity has permission to interact with an area
	/// </summary>
	[MySessionComponentDescriptor(MyUpdateOrder.NoUpdate)]
	public class MyAreaPermissionSystem : MySessionComponentBase
	{
		/// <summary>
		/// Static instance of the <see cref="MyAreaPermissionSystem"/> component
		/// </summary>
		public static MyAreaPermissionSystem Static;

		/// <inheritdoc/>
		protected override void UnloadData()
		{
			base.UnloadData();
			Static = null;
		}

		/// <inheritdoc/>
		public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
		{
			base.Init(sessionComponent);
			Static = this;
		}

		public bool HasPermission(MyEntity character, MyStringId permission)
		{
			if ( character == null )
				return false;

			var identityFromEntity = Sandbox.Game.Players.MyIdentities.Static.GetIdentityFromEntity(character);
			// An entity without an identity is checked as identity 0.
			long identityId = identityFromEntity != null ? identityFromEntity.Id : 0L;
			return HasPermission(identityId, character.PositionComp.GetPosition(), permission);
		}

		public bool HasPermission(MyEntity character, MyEntity entity, MyStringId permission)
		{
			if ( entity == null ) return false;
			// Entities are judged by the center of their world bounding sphere, while characters
			// in the other overloads are judged by their own position.
			entity.Components.TryGet(out MyPositionComponentBase position);
			if ( position == null )
				return false;

			return HasPermission(character, position.WorldVolume.Center, permission);
		}

		public bool HasPermission(long identityId, MyEntity entity, MyStringId permission)
		{
			if ( entity == null ) return false;
			entity.Components.TryGet(out MyPositionComponentBase position);
			if ( position == null )
				return false;

			return HasPermission(identityId, position.WorldVolume.Center, permission);
		}

		public bool HasPermission(MyEntity character, Vector3D position, MyStringId permission)
		{
			if ( character == null ) return false;
			
			var identityFromEntity = Sandbox.Game.Players.MyIdentities.Static.GetIdentityFromEntity(character);
			long identityId = identityFromEntity != null ? identityFromEntity.Id : 0L;
			return HasPermission(identityId, position, permission);
		}

		/// <remarks>
		/// When an area has an owner, also checks whether the identity
		/// is allowed to interact according to the kingdom's diplomacy rules 
		/// </remarks>
		/// <param name="identityId">
		/// The character identity ID performing the action
		/// </param>
		/// <param name="position">
		/// The position to test, in world space
		/// </param>
		public bool HasPermission(long identityId, Vector3D position, MyStringId permission)
		{
			return HasPermission(identityId, position, permission.Id);
		}

		private bool HasPermission(long identityId, Vector3D position, int permissionId)
		{
			var areaComponent = ((VRage.Session.MySession) MySession.Static).Components.Get<MyAreaOwnershipSystem>();
			var areaInfo = areaComponent.GetAreaInfo(position);

			// Positions outside any known area are unrestricted.
			if ( areaInfo == null )
				return true;
			
			// only check permissions for the current owner. other permissions are overridden
			long ownerIdentityId = areaInfo.State == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Occupied ? areaInfo.Owner : 0L;
			// Areas that are not Occupied, or have no owner, allow everything.
			if ( ownerIdentityId == 0L )
				return true;

			var diplomaticRelationship = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(
				new MyDiplomaticParty(identityId),
				new MyDiplomaticParty(ownerIdentityId)
			);

			// Null means no rule has applied yet. A grant from either list sets true, and a later
			// refusal keeps it true, so any grant wins. The access list is skipped for Interaction
			// and Destroy, so for those only the overrides and the defaults decide.
			bool? result = null;
			
			// check area access list
			if ( areaInfo.Access != null && permissionId != MyPermissionsConstants.Interaction.Id && permissionId != MyPermissionsConstants.Destroy.Id )
				result = areaInfo.Access.HasPermission(identityId) ? true : result ?? false;

			// check area's permissions overrides
			if ( areaInfo.Permissions != null )
				result = areaInfo.Permissions.HasPermission(permissionId, diplomaticRelationship.Status) ? true : result ?? false;
			
			// fall back to default permissions
			result = result ?? MyPermissionSetDefinition.Default.HasPermission(permissionId, diplomaticRelationship.Status);

			// The defaults are only consulted when neither list applied. For example, an access
			// list that omits the identity, with no overrides present, yields false without
			// reaching the defaults.
			return result.Value;
		}
	}
}
