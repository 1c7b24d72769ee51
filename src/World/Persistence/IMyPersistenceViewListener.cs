/*
 * Receives persistence view notifications for block and loaded events.
 */
namespace Medieval.World.Persistence
{
    public interface IMyPersistenceViewListener
    {
        void OnBlock();
        void OnLoaded();
    }
}
