// Stand-in for the engine's VRageRender.Messages: sprite drawing modes.
namespace VRageRender.Messages
{
    public enum SpriteBatchMode
    {
        Default,
        Normal,
        Standard,
        AlphaBlend,
        AlphaMask,
        QueuedDeffered,
    }

    public enum SpriteEffects
    {
        None,
    }
}
