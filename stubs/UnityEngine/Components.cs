// Stand-in for Unity's physics, particle and animation components (UnityEngine): they exist and can be removed.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component { }

    public class Collider : Component { }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float height, radius;
    }

    public class ParticleSystem : Component { }

    public class RuntimeAnimatorController : Object { }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimatorCullingMode cullingMode;
        public float speed = 1f;

        public void SetInteger(string name, int value) => _ints[name] = value;
        public int GetInteger(string name) => _ints.TryGetValue(name, out var v) ? v : 0;
        /// <summary>
        /// Does nothing here, whereas Unity's Animator.Update advances the animation state by
        /// deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public enum KeyCode { None, E, Escape, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, LeftAlt, LeftShift, LeftControl }

    /// <summary>The keys and wheel of one frame; the host presses, holds and scrolls.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>();

        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool GetKey(KeyCode key) => Held.Contains(key) || Down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        public static void Hold(KeyCode key) => Held.Add(key);
        public static void Press(KeyCode key) => Down.Add(key);
        public static void Scroll(float y) => mouseScrollDelta = new Vector2(0f, y);

        /// <summary>
        /// Held keys are cleared too, so a hold lasts one frame; in Unity GetKey stays true while
        /// the key is down.
        /// </summary>
        internal static void EndFrame()
        {
            Held.Clear();
            Down.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }
}
