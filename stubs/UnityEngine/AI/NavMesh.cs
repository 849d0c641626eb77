// Stand-in for Unity's AI navigation (UnityEngine.AI, Unity.AI.Navigation): a NavMeshSurface keeps its settings.
namespace UnityEngine.AI
{
    public enum NavMeshCollectGeometry
    {
        RenderMeshes,
        PhysicsColliders
    }
}

namespace Unity.AI.Navigation
{
    public enum CollectObjects
    {
        All
    }

    public sealed class NavMeshSurface : UnityEngine.Behaviour
    {
        public CollectObjects collectObjects { get; set; }

        public UnityEngine.AI.NavMeshCollectGeometry useGeometry { get; set; }

        public UnityEngine.LayerMask layerMask { get; set; }

        public int defaultArea { get; set; }
    }
}
