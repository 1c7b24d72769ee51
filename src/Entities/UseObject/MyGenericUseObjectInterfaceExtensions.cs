/*
 * Picks the use-object interface for a dummy name: the first filtered interface that applies wins,
 * filtered ones that do not apply are skipped, and otherwise the last unfiltered one found is
 * returned, or null if there is none.
 */
using VRage.Components;
using VRage.Game.Components;

namespace Medieval.Entities.UseObject
{
	public static class MyGenericUseObjectInterfaceExtensions
	{
		public static IMyGenericUseObjectInterface FindInterface(this MyEntityComponentContainer container, string dummyName)
		{
			IMyGenericUseObjectInterface result = null;
			foreach (IMyGenericUseObjectInterface component in container.GetComponents<IMyGenericUseObjectInterface>())
			{
				IMyGenericUseObjectInterfaceFiltered filteredInterface;
				if ((filteredInterface = (component as IMyGenericUseObjectInterfaceFiltered)) != null)
				{
					if (!filteredInterface.AppliesTo(dummyName))
					{
						continue;
					}
					return component;
				}
			    result = component;
			}
			return result;
		}
	}
}
