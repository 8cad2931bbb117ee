// Stand-in for the Unity engine: Camera (nothing is rendered; it is a place and a view direction)
namespace UnityEngine
{
    public class Camera : Behaviour
    {
    }
}
