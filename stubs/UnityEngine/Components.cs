// Stand-in for the Unity engine (not Unity itself): the built-in components, settings and
// attributes the scripts use. Physics and rendering are not simulated: bodies keep their velocity,
// renderers, flares and fog keep their values, and the host delivers collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public float mass = 1f;

        /// <summary>
        /// Velocity changes at once, using Time.deltaTime, even when isKinematic is set; Unity
        /// instead applies the force at the next physics step over the fixed timestep and leaves a
        /// kinematic body unmoved.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            float dt = Time.deltaTime;
            velocity += mode switch
            {
                ForceMode.Force => force * dt / mass,
                ForceMode.Acceleration => force * dt,
                ForceMode.Impulse => force / mass,
                _ => force,
            };
        }
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;
    }

    public class MeshCollider : Collider { }

    /// <summary>What the physics engine reports of a contact; the host creates it.</summary>
    public class Collision
    {
        public Collision(GameObject other, Vector3 impulse)
        {
            gameObject = other;
            this.impulse = impulse;
        }

        public GameObject gameObject { get; }
        public Vector3 impulse { get; }
    }

    public class Renderer : Behaviour { }

    public class Animation : Behaviour { }

    public class LensFlare : Behaviour
    {
        public float brightness;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main => Engine.objects
            .Where(o => o.activeInHierarchy && o.CompareTag("MainCamera"))
            .Select(o => o.GetComponent<Camera>())
            .FirstOrDefault(c => c != null && c.enabled);
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float endsAt = -1f;

        public void Play() => endsAt = clip == null ? -1f : Time.unscaledTime + clip.length;

        /// <summary>True from Play until the clip's length has passed.</summary>
        public bool isPlaying => Time.unscaledTime < endsAt;
    }

    public static class RenderSettings
    {
        public static float fogStartDistance;
        public static float fogEndDistance;
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Batching is a rendering matter, so nothing is combined here.</summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }

    public class AsyncOperation
    {
        public float progress { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    /// <summary>Values kept for the life of the process.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }
}
