/*
 * Sets the saved growth time to zero for every growth step in saved growable modules. These are
 * the modules of the sectors inspected by the per-face providers of every planet environment
 * component found among all entities' components.
 */
using System.Linq;
using ObjectBuilders.Definitions;
using Sandbox.Game.World;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.WorldEnvironment.ObjectBuilders;
using VRage.Session;

namespace Medieval.World.Generator
{
	[MyWorldGenerator.OperationType(typeof(MyObjectBuilder_WorldGeneratorOperation_ResetGrowables))]
	public class MyOperationResetGrowables : MyWorldGeneratorOperationBase
	{
		public override void Apply(MySession session)
		{
			foreach (var planetEnvironment in MyEntities.GetEntities().SelectMany(x => x.Components).Where(x => x is MyPlanetEnvironmentComponent).Cast<MyPlanetEnvironmentComponent>())
			{
				foreach (var providerKeyValue in planetEnvironment.PerFaceProviders)
				{
					var provider = providerKeyValue;
					provider.InspectSectors((x) =>
					{
						// Sectors with no saved modules have nothing to reset.
						if (x.SavedModules == null)
							return; //skip

						var growableModule = (MyObjectBuilder_GrowableEnvironmentModule)x.SavedModules.FirstOrDefault(m => m.Builder is MyObjectBuilder_GrowableEnvironmentModule).Builder;
						if (growableModule != null)
						{
							var steps = growableModule.SavedGrowthSteps;
							for (int i = 0; i < steps.Count; i++)
							{
								// The step is read into a local, changed and stored back, so the
								// change reaches the list even when the step is a value type.
								MyObjectBuilder_GrowableEnvironmentModule.GrowthStepInfo step = steps[i];
								step.Time = 0;
								steps[i] = step;
							}
						}
					});
				}
			}
		}
	}
}
