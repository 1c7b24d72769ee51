/*
 * Builds blueprint forms of a saved scene and measures the bounds of scenes. The client-side
 * conversion keeps the entities and groups as they are and puts in front of them a building group
 * flagged as needing conversion. The server-side conversion turns each entity into its grid
 * family's blueprint container and adds hierarchy ids to it. It then replaces every group with a
 * single building group that holds one component per entity and one edge per entity pair. That
 * group also gets a newly allocated id and deep clones of the source entities, with their
 * inventories emptied, plus the source groups except small-to-large ones. GetBlueprintSize merges
 * the scene bounding boxes and flags whether any entity already uses a blueprint grid container.
 */
using System.Collections.Generic;
using VRage.Library.Collections;
using VRageMath;
using VRage;
using VRage.Game;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.ObjectBuilders.Scene;
using VRage.Scene;

namespace Medieval.GameSystems.Building
{
	public static class MyBlueprintConverter
	{
		public static MyObjectBuilder_Scene ConvertToBlueprintGridsClientSide(MyObjectBuilder_Scene scene, EntityId controlBlockId, Medieval.ObjectBuilders.Components.Grid.MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintDescriptor bpDesc, long? ownerIdentityId)
		{
			MyObjectBuilder_Scene bpScene = new MyObjectBuilder_Scene();
			bpScene.SubtypeName = scene.SubtypeName;
			bpScene.BoundingBox = scene.BoundingBox;
			bpScene.BoundingSphere = scene.BoundingSphere;
			// The same entity and group objects from the source scene are added, not clones, and
			// no definitions are looked up.
			bpScene.Entities.AddRange(scene.Entities);

			Medieval.ObjectBuilders.Components.Grid.MyObjectBuilder_SurvivalBlueprintBuildingGroup group = new Medieval.ObjectBuilders.Components.Grid.MyObjectBuilder_SurvivalBlueprintBuildingGroup();
			group.NeedsConverting = true;
			group.ControlBlockId = controlBlockId;
			group.Descriptor = bpDesc;
			group.OwnerIdentityId = ownerIdentityId;
			// The new building group goes in first, ahead of the source scene's groups.
			bpScene.Groups.Add(group);
			bpScene.Groups.AddRange(scene.Groups);

			return bpScene;
		}

		/// <summary>
		/// Returns null as soon as any entity lacks a container definition, a grid data component,
		/// a grid family definition or a blueprint container definition, so no partial scene is
		/// returned.
		/// </summary>
		public static MyObjectBuilder_Scene ConvertToBlueprintGridsServerSide(MyObjectBuilder_Scene scene, EntityId controlBlockId, Medieval.ObjectBuilders.Components.Grid.MyObjectBuilder_SurvivalBlueprintBuildingGroup.BlueprintDescriptor bpDesc, long? ownerIdentityId)
		{
			MyObjectBuilder_Scene bpScene = new MyObjectBuilder_Scene();
			bpScene.SubtypeName = scene.SubtypeName;
			bpScene.BoundingBox = scene.BoundingBox;
			bpScene.BoundingSphere = scene.BoundingSphere;

			foreach (MyObjectBuilder_EntityBase entity in scene.Entities)
			{
				MyContainerDefinition entityContainerDef = VRage.Game.MyDefinitionManager.Get<MyContainerDefinition>(entity.GetId());
				if (entityContainerDef == null)
					return null;
				VRage.Definitions.Components.Entity.CubeGrid.MyGridDataComponentDefinition gridDataDef = null;
				// The first component whose definition is grid data wins.
				foreach (MyContainerDefinition.Component containerComponent in entityContainerDef.Components)
				{
					if ((gridDataDef = containerComponent.Definition as VRage.Definitions.Components.Entity.CubeGrid.MyGridDataComponentDefinition) != null)
					{
						break;
					}
				}
				
				if (gridDataDef == null)
					return null;

				VRage.Definitions.Grid.MyGridFamilyDefinition gridDef = VRage.Game.MyDefinitionManager.Get<VRage.Definitions.Grid.MyGridFamilyDefinition>(gridDataDef.Id);
				if (gridDef == null)
					return null;

				MyContainerDefinition containerDef = VRage.Game.MyDefinitionManager.Get<MyContainerDefinition>(gridDef.BlueprintGridDefinitionId);
				if (containerDef == null)
					return null;

				MyObjectBuilder_EntityBase newEntity = MyObjectBuilder_EntityBase.MorphContainer(entity, containerDef);
				// Hierarchy ids are built from the unmorphed source entity's hierarchy component
				// and then attached to the morphed entity.
				MyObjectBuilder_GridHierarchyIdsComponent hierarchyIds = new MyObjectBuilder_GridHierarchyIdsComponent(entity.ComponentContainer.GetComponent<MyObjectBuilder_GridHierarchyComponent>());
				newEntity.ComponentContainer.AddComponent(hierarchyIds);
				bpScene.Entities.Add(newEntity);
			}

			foreach (MyObjectBuilder_Group group in scene.Groups)
			{
				// These groups are cleared again further down, so only the building group remains
				// in the result.
				bpScene.Groups.Add(group); 
			}

			Medieval.ObjectBuilders.Components.Grid.MyObjectBuilder_SurvivalBlueprintBuildingGroup buildingGroup = new Medieval.ObjectBuilders.Components.Grid.MyObjectBuilder_SurvivalBlueprintBuildingGroup();
			buildingGroup.NeedsConverting = false;
			buildingGroup.ControlBlockId = (EntityId)controlBlockId.Value;
			buildingGroup.Descriptor = bpDesc;
			// Capacities are preset from the entity count n; the edge list gets n(n-1)/2 entries,
			// so 4 entities give 6 edges.
			buildingGroup.Components = new List<SerializableDefinitionId>(bpScene.Entities.Count);
			buildingGroup.Entities = new List<ulong>(bpScene.Entities.Count);
			buildingGroup.Edges = new List<SerializableEdge>(bpScene.Entities.Count*bpScene.Entities.Count);
			buildingGroup.OwnerIdentityId = ownerIdentityId;

			for (int i = 0; i < bpScene.Entities.Count; i++)
			{
				MyObjectBuilder_EntityBase entity = bpScene.Entities[i];
				// Every component id uses the building component type with an empty subtype.
				SerializableDefinitionId componentId = new SerializableDefinitionId(typeof(Medieval.ObjectBuilders.Components.Grid.MyObjectBuilder_SurvivalBlueprintBuildingComponent), string.Empty);
				buildingGroup.Components.Add(componentId);
				buildingGroup.Entities.Add((ulong)entity.EntityId);
				// Starting at i+1 records each unordered pair once and leaves out self-edges.
				for (int e = i+1; e < bpScene.Entities.Count; e++)
				{
					MyObjectBuilder_EntityBase entitiy2 = bpScene.Entities[e];
					SerializableEdge edge = new SerializableEdge((ulong)entity.EntityId, (ulong)entitiy2.EntityId);
					buildingGroup.Edges.Add(edge);
				}
			}

			buildingGroup.Id = (ulong) MyEntityIdentifier.AllocateId();

			buildingGroup.OriginalEntities = new MySerializableList<MyObjectBuilder_EntityBase>();
			buildingGroup.OriginalGroups = new MySerializableList<MyObjectBuilder_Group>();
			// Clones come from the source scene's entities, so the stored originals keep their
			// source containers rather than the morphed ones.
			foreach (MyObjectBuilder_EntityBase entity in scene.Entities)
			{
				MyObjectBuilder_EntityBase clonedEntity = entity.DeepClone();
				MyObjectBuilder_GridHierarchyComponent hierarchyComponent = clonedEntity.ComponentContainer.GetComponent<MyObjectBuilder_GridHierarchyComponent>();
				if (hierarchyComponent != null)
				{
					foreach (MyObjectBuilder_GridHierarchyComponent.BlockToEntity mapping in hierarchyComponent.BlockToEntityMap)
					{
						MyObjectBuilder_Inventory inventory = mapping.Entity?.ComponentContainer?.GetComponent<MyObjectBuilder_Inventory>();
						if (inventory != null)
						{
							// Items are cleared and NextItemId is reset, so the stored originals
							// hold no inventory contents.
							inventory.Items.Clear();
							inventory.NextItemId = 0;
						}
					}
				}
				buildingGroup.OriginalEntities.Add(clonedEntity);
			}

			foreach (MyObjectBuilder_Group group in scene.Groups)
			{
				// Small-to-large groups are left out of the stored originals.
				if (!(group is Medieval.ObjectBuilders.Components.Grid.MyObjectBuilder_SmallToLargeGroup))
				{
					buildingGroup.OriginalGroups.Add(group.DeepClone());
				}
			}

			bpScene.Groups.Clear();
			bpScene.Groups.Add(buildingGroup);

			return bpScene;
		}

		/// <summary>
		/// targetIsBlueprint is OR-ed in, so a true passed in stays true. Once it is true, each
		/// scene's entity scan stops after its first entity, but that scene's box is still merged.
		/// An empty list returns an invalid box.
		/// </summary>
		public static BoundingBoxD GetBlueprintSize(List<MyObjectBuilder_Scene> scenes, ref bool targetIsBlueprint)
		{
			BoundingBoxD bbox = BoundingBoxD.CreateInvalid();
			foreach (var sc in scenes)
			{
				foreach (var se in sc.Entities)
				{
					MyContainerDefinition targetGridDef = VRage.Game.MyDefinitionManager.Get<MyContainerDefinition>(se.GetId());

					targetIsBlueprint |= targetGridDef != null && targetGridDef.Tags.Contains(VRage.Definitions.Grid.MyGridFamilyDefinition.BlueprintGridTag);
					if (targetIsBlueprint)
						break;
				}
				// The first scene's box replaces the invalid start box, and later boxes are then
				// included into it.
				if (!bbox.IsValid)
					bbox = sc.BoundingBox;
				else
					bbox.Include(sc.BoundingBox);
			}

			return bbox;
		}
	}
}
