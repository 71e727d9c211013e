// Engine stand-in: UnityEngine.WrapMode, how a curve or animation behaves past its ends (values as the engine's).
namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }
}
