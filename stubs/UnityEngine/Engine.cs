// Stand-in for the Unity engine's input, time, render settings, camera, renderers and physics body
// (UnityEngine): the host sets the keyboard, the frame time and moves the bodies; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum KeyCode
    {
        Space,
        A,
        D,
        S,
        W,
        LeftShift,
        LeftAlt
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_pressed = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

        /// <summary>The host's keyboard: a key pressed now is down in the next frame only.</summary>
        public static void Press(KeyCode key)
        {
            if (s_held.Add(key)) s_pressed.Add(key);
        }

        public static void Release(KeyCode key)
        {
            s_held.Remove(key);
            s_pressed.Remove(key);
        }

        public static void NextFrame()
        {
            s_down = s_pressed;
            s_pressed = new HashSet<KeyCode>();
        }
    }

    public static class Time
    {
        public static float deltaTime = 0.02f;
    }

    public static class RenderSettings
    {
        public static Color fogColor;
        public static float fogDensity;
    }

    public class Camera : Behaviour
    {
    }

    public class Renderer : Component
    {
        public Material material = new Material();
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Material : Object
    {
        public void SetFloat(int nameID, float value)
        {
        }

        public void SetFloatArray(int nameID, float[] values)
        {
        }
    }

    public static class Shader
    {
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public enum ForceMode
    {
        VelocityChange
    }

    /// <summary>The host moves the body: its velocity into its position, gravity while useGravity.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;

        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    }
}
