// Stand-in for the engine's VRageRender: MyBillboard's blend types.
namespace VRageRender
{
    public class MyBillboard
    {
        public enum BlendTypeEnum
        {
            Standard,
            AdditiveBottom,
            AdditiveTop,
            LDR,
            PostPP,
        }
    }
}
