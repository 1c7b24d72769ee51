/*
 * Adds a check for whether this handler applies to a dummy name.
 */
namespace Medieval.Entities.UseObject;

public interface IMyGenericUseObjectInterfaceFiltered : IMyGenericUseObjectInterface
{
    bool AppliesTo(string dummyName);
}
