/*
 * Holds the definition classes for individual quest condition kinds, all derived from an abstract
 * base that stores the hidden flag and supplies a factory. The factory maps each builder type to
 * the class tagged with MyQuestConditionDefinitionTypeAttribute. Each class copies its builder's
 * settings in Init and reports, through SerializedTypeId, which component builder type the running
 * condition uses. GetCompletedDescription starts from a fresh empty list from the base and appends
 * the localized text lines for that condition; callers such as the composite concatenate these
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.Definitions.Block;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.Quests.Conditions
{
	/// <summary>
	/// The attribute registers this hierarchy with an object factory keyed by
	/// MyQuestConditionDefinitionTypeAttribute tags.
	/// </summary>
	[MyFactorable(typeof(MyObjectFactory<MyQuestConditionDefinitionTypeAttribute, MyQuestConditionBaseDefinition>))]
	public abstract class MyQuestConditionBaseDefinition
	{
		#region Properties

		//IsHidden means this condition won't be active neither shown on HUD.
		public bool IsHidden { get; private set; }
		/// <summary>
		/// The builder type of the runtime condition state, which differs from the definition
		/// builder type used to create this definition.
		/// </summary>
		public abstract MyObjectBuilderType SerializedTypeId { get; }

		/// <summary>
		/// Fetched from the generic factory on each access rather than cached in a field.
		/// </summary>
		public static MyObjectFactory<MyQuestConditionDefinitionTypeAttribute, MyQuestConditionBaseDefinition> Factory => MyObjectFactory<MyQuestConditionDefinitionTypeAttribute, MyQuestConditionBaseDefinition>.Get();

		#endregion

		/// <summary>
		/// Overrides call this first so IsHidden is set before their own fields.
		/// </summary>
		public virtual void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			IsHidden = builder.IsHidden;
		}

		/// <summary>
		/// Returns a new list on every call, so overrides can append to it freely.
		/// </summary>
		public virtual List<string> GetCompletedDescription()
		{
			return new List<string>();
		}
	}


	[MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionPlaceBlockDefinition))]
	public class MyQuestConditionPlaceBlockDefinition : MyQuestConditionBaseDefinition
	{
		public HashSet<MyDefinitionId> AllowedBlocks { get; private set; }
		public int Amount { get; private set; }

		public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			base.Init(builder);

			// A set, so a block named both as DefinitionId and in AllowedBlocks, or listed twice,
			// is counted once.
			AllowedBlocks = new HashSet <MyDefinitionId>();

			var placeBlock = builder as MyObjectBuilder_QuestConditionPlaceBlockDefinition;
			// The single DefinitionId is used only when the builder marks it as not empty; it is
			// merged with the AllowedBlocks list instead of replacing it.
			if (!placeBlock.IsEmpty)
			{
				AllowedBlocks.Add((MyDefinitionId)placeBlock.DefinitionId);
			}

			if (placeBlock.AllowedBlocks != null)
			{
				foreach (var id in placeBlock.AllowedBlocks)
				{
					AllowedBlocks.Add((MyDefinitionId)id);
				}
			}

			Amount = placeBlock.Amount;
		}

		public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionPlaceBlock);

		/// <summary>
		/// The text depends on how many distinct blocks are allowed: none gives no line, one gives
		/// a single-block sentence, and two or more give a list sentence.
		/// </summary>
		public override List<string> GetCompletedDescription()
		{
			var list = base.GetCompletedDescription();

			if (AllowedBlocks.Count == 1)
			{
				var id = AllowedBlocks.First();
				var blockDef = MyDefinitionManager.Get<MyBlockDefinition>(id);
				// Falls back to the raw id text when the block definition is not found, so the
				// sentence always names something.
				string blockName = id.ToString();
				if (blockDef != null)
					blockName = blockDef.DisplayNameText;
				list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_PlaceBlock_Completed), Amount, blockName));
			}
			else if (AllowedBlocks.Count > 1)
			{
				// In the list case, blocks whose definition is missing are left out. For example,
				// allowed ids X and Y with only X found give just X's display name, and if none
				// are found the names part stays empty.
				string names = string.Empty;
				foreach (var id in AllowedBlocks)
				{
					var blockDef = MyDefinitionManager.Get<MyBlockDefinition>(id);
					if (blockDef != null)
					{
						if (names.Length != 0)
							names += ", ";
						names += blockDef.DisplayNameText;
					}

				}
				// Amount fills the first format argument and the comma-separated names the second.
				list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_PlaceBlock_List_Completed), Amount, names));
			}

			return list;
		}
	}

	[MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionProspectingDefinition))]
	public class MyQuestConditionProspectingDefinition : MyQuestConditionBaseDefinition
	{
		#region Properties

		/// <summary>
		/// Stays null when the builder gives no waypoint.
		/// </summary>
		public MyDefinitionId? WaypointDefinition { get; private set; }

		/// <summary>
		/// A set, so repeated material ids in the builder are stored once.
		/// </summary>
		private HashSet<MyDefinitionId> m_supportedVoxelMaterials = new HashSet<MyDefinitionId>();
		public IReadOnlyCollection<MyDefinitionId> SupportedVoxelMaterials => m_supportedVoxelMaterials;

		public float InitialSearchDistance { get; private set; }
		public float? MaxSearchDistance { get; private set; }

		#endregion

		public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			base.Init(builder);

			var prospectBuilder = builder as MyObjectBuilder_QuestConditionProspectingDefinition;

			if (prospectBuilder.WaypointDefinition.HasValue)
			{
				WaypointDefinition = prospectBuilder.WaypointDefinition.Value;
			}

			if (prospectBuilder.SupportedVoxelMaterials != null)
			{
				foreach (var id in prospectBuilder.SupportedVoxelMaterials)
				{
					m_supportedVoxelMaterials.Add(id);
				}
			}

			// Defaults to 150.0 when unset, while MaxSearchDistance below stays null when unset,
			// meaning no upper limit is given.
			InitialSearchDistance = prospectBuilder.InitialSearchDistance ?? 150.0f;

			if (prospectBuilder.MaxSearchDistance.HasValue)
			{
				MaxSearchDistance = prospectBuilder.MaxSearchDistance.Value;
			}
		}

		public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionProspecting);

		/// <summary>
		/// Always adds exactly one fixed line, regardless of the materials or distances.
		/// </summary>
		public override List<string> GetCompletedDescription()
		{
			var list = base.GetCompletedDescription();
			list.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_Prospecting_Completed));
			return list;
		}
	}

	[MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionQuestCompletedDefinition))]
	public class MyQuestConditionQuestCompletedDefinition : MyQuestConditionBaseDefinition
	{
		/// <summary>
		/// Left at its default value when the builder's subtype name is null, empty or whitespace.
		/// </summary>
		public MyStringHash QuestSubtypeId { get; private set; }

		public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			base.Init(builder);

			var questConditionBuilder = builder as MyObjectBuilder_QuestConditionQuestCompletedDefinition;

			if (!String.IsNullOrWhiteSpace(questConditionBuilder.SubtypeName))
			{
				QuestSubtypeId = MyStringHash.GetOrCompute(questConditionBuilder.SubtypeName);
			}
		}

		public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionQuestCompleted);

		public override List<string> GetCompletedDescription()
		{
			var list = base.GetCompletedDescription();
			// Adds one line only when a quest subtype was set.
			if (QuestSubtypeId != MyStringHash.NullOrEmpty)
			{
				// Lookup passes false; a quest that is not loaded is named by the unspecified quest
				// text, as in the condition's active description.
				var questDef = MyDefinitionManager.Get<MyQuestDefinition>(QuestSubtypeId, false);
				list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_QuestCompleted_Completed), questDef?.DisplayNameText ?? MyTexts.GetString(MyMedievalTexts.QuestCondition_UnspecifiedQuest)));
			}
			return list;
		}
	}

	[MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionQuestFailedDefinition))]
	public class MyQuestConditionQuestFailedDefinition : MyQuestConditionBaseDefinition
	{
		/// <summary>
		/// Filled the same way as in the quest completed condition: a blank subtype name leaves it
		/// unassigned.
		/// </summary>
		public MyStringHash QuestSubtypeId { get; private set; }

		public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			base.Init(builder);

			var questConditionBuilder = builder as MyObjectBuilder_QuestConditionQuestFailedDefinition;

			if (!String.IsNullOrWhiteSpace(questConditionBuilder.SubtypeName))
			{
				QuestSubtypeId = MyStringHash.GetOrCompute(questConditionBuilder.SubtypeName);
			}
		}

		public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionQuestFailed);

		public override List<string> GetCompletedDescription()
		{
			var list = base.GetCompletedDescription();
			// As with the completed condition, a quest that cannot be found is named by the
			// unspecified quest text.
			if (QuestSubtypeId != MyStringHash.NullOrEmpty)
			{
				var questDef = MyDefinitionManager.Get<MyQuestDefinition>(QuestSubtypeId, false);
				list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_QuestFailed_Completed), questDef?.DisplayNameText ?? MyTexts.GetString(MyMedievalTexts.QuestCondition_UnspecifiedQuest)));
			}
			return list;
		}
	}


	[MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionQuestStartedDefinition))]
	public class MyQuestConditionQuestStartedDefinition : MyQuestConditionBaseDefinition
	{
		/// <summary>
		/// A blank subtype name leaves this unassigned, and then no completed line is produced.
		/// </summary>
		public MyStringHash QuestSubtypeId { get; private set; }

		public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			base.Init(builder);

			var questConditionBuilder = builder as MyObjectBuilder_QuestConditionQuestStartedDefinition;

			if (!String.IsNullOrWhiteSpace(questConditionBuilder.SubtypeName))
			{
				QuestSubtypeId = MyStringHash.GetOrCompute(questConditionBuilder.SubtypeName);
			}
		}

		public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionQuestStarted);

		public override List<string> GetCompletedDescription()
		{
			var list = base.GetCompletedDescription();
			if (QuestSubtypeId != MyStringHash.NullOrEmpty)
			{
				var questDef = MyDefinitionManager.Get<MyQuestDefinition>(QuestSubtypeId, false);
				list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_QuestStarted_Completed), questDef?.DisplayNameText ?? MyTexts.GetString(MyMedievalTexts.QuestCondition_UnspecifiedQuest)));
			}
			return list;
		}
	}

	[MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionResearchUnlockedDefinition))]
	public class MyQuestConditionResearchUnlockedDefinition : MyQuestConditionBaseDefinition
	{
		/// <summary>
		/// Null when the builder marks its id as empty, and then the completed description has no
		/// line.
		/// </summary>
		public MyDefinitionId? DefinitionId { get; private set; }

		public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			base.Init(builder);

			var researchBuilder = builder as MyObjectBuilder_QuestConditionResearchUnlockedDefinition;
			if (!researchBuilder.IsEmpty)
			{
				DefinitionId = (MyDefinitionId)researchBuilder.DefinitionId;
			}
		}

		public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionResearchUnlocked);

		public override List<string> GetCompletedDescription()
		{
			var list = base.GetCompletedDescription();
			if (DefinitionId.HasValue)
			{
				// The id is looked up as any visual definition, so the unlocked item need not be a
				// block. If the lookup finds nothing, the raw id text is shown instead.
				var defnBase = MyDefinitionManager.Get<MyVisualDefinitionBase>(DefinitionId.Value);
				string itemName = DefinitionId.Value.ToString();
				if (defnBase != null)
					itemName = defnBase.DisplayNameText;
				list.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_ResearchUnlocked_Completed), itemName));
			}
			return list;
		}
	}

	/// <summary>
	/// Carries no settings beyond the hidden flag.
	/// </summary>
	[MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionTutorialCompletedDefinition))]
	public class MyQuestConditionTutorialCompletedDefinition : MyQuestConditionBaseDefinition
	{
		public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			base.Init(builder);
		}

		public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionTutorialCompleted);

		/// <summary>
		/// Adds nothing to the base, so this condition always reports an empty completed
		/// description.
		/// </summary>
		public override List<string> GetCompletedDescription()
		{
			return base.GetCompletedDescription();
		}

	}
}
