/*
 * Groups placement rules that are resolved by definition id. A placement passes only when every
 * rule in the group passes.
 */
using System.Collections.Generic;
using VRage.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRageMath;
using Medieval.ObjectBuilders.Definitions.GameSystems.Building;

namespace Medieval.Definitions.Session.Building
{
	[MyDefinitionType(typeof(MyObjectBuilder_PlacementRulesDefinition))]
	[MyDependency(typeof(MyPlacementRuleDefinition), Recursive = true)]
	public class MyPlacementRulesDefinition : MyDefinitionBase
	{
		public List<MyPlacementRuleDefinition> PlacementRules;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var myOb = builder as MyObjectBuilder_PlacementRulesDefinition;

			PlacementRules = new List<MyPlacementRuleDefinition>();
			if (myOb.Rules != null)
			{
				foreach (var id in myOb.Rules)
				{
					// Each id is looked up as a placement rule. An id that resolves to nothing is
					// logged as a warning and skipped, so the list can end up shorter than the
					// builder's.
					var rule = MyDefinitionManager.Get<MyPlacementRuleDefinition>(id);
					if (rule == null)
					{
						MyLog.Default.Warning($"Definition Id: {id} is not {nameof(MyPlacementRuleDefinition)} and will not be added");
					}
					else
					{
						PlacementRules.Add(rule);
					}
				}
			}
		}

		/// <summary>
		/// Rules run in list order, and the first failure returns false. An empty list returns
		/// true.
		/// </summary>
		public bool IsValid(long identityId, Vector3D position)
		{
			foreach (var rule in PlacementRules)
			{
				if (!rule.IsValid(identityId, position))
				{
					return false;
				}
			}

			return true;
		}
	}
}
