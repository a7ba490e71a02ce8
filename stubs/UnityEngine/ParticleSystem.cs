// Stand-in for the Unity engine: ParticleSystem, the component of a particle effect. The code only finds and removes
// it; nothing is simulated or drawn.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
    }
}
