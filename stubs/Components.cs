// Stand-in for the Unity engine: renderers, sprites, materials and shaders, Animator,
// ParticleSystem, audio, Camera and the 3D Rigidbody. Nothing is drawn or heard; sprites, clips
// and shaders are named blank placeholders. A plain replacement so that the game's scripts build
// and run outside Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Renderer : Behaviour
    {
        public Material material;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public int sortingLayerID;
        public int sortingOrder;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> added = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>The host's side: a shader that Find then finds.</summary>
        public static Shader Add(string name)
        {
            var shader = new Shader { name = name };
            added[name] = shader;
            return shader;
        }

        public static Shader Find(string name) => added.TryGetValue(name, out Shader shader) ? shader : null;

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
                ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        /// <summary>
        /// The shader argument is ignored, and the material keeps no shader, unlike Unity, where
        /// the new material uses the given shader.
        /// </summary>
        public Material(Shader shader)
        {
        }

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out float value) ? value : 0f;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                        return camera;
                return null;
            }
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly List<(string trigger, float length, string function)> events = new List<(string, float, string)>();

        /// <summary>The host's side: the clip started by trigger sends function to the object's
        /// scripts at its end, length seconds later.</summary>
        public void AddEvent(string trigger, float length, string function)
        {
            events.Add((trigger, length, function));
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetTrigger(string name)
        {
            foreach (var clip in events)
                if (clip.trigger == name)
                    Engine.Schedule(this, clip.function, clip.length, -1f, () => Engine.SendToObject(gameObject, clip.function));
        }
    }

    public class ParticleSystem : Component
    {
        bool playing;
        float rotationMultiplier;

        public bool isPlaying => playing;

        public bool isStopped => !playing;

        public MainModule main => new MainModule(this);

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float startRotationMultiplier
            {
                get => system.rotationMultiplier;
                set => system.rotationMultiplier = value;
            }
        }
    }

    public class AudioSource : Behaviour
    {
        bool playing;

        public AudioClip clip;
        public bool loop;

        public bool isPlaying => playing;

        /// <summary>The host's side: the clip of the last PlayOneShot.</summary>
        public AudioClip lastOneShot { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop, even for a clip that does not loop; in Unity it
            // turns false when a non-looping clip ends.
            playing = clip != null;
        }

        public void Stop()
        {
            playing = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            // Only records the clip: nothing plays, volumeScale is ignored and isPlaying is
            // unchanged.
            lastOneShot = clip;
        }
    }

    public enum ForceMode { Acceleration }

    public class Rigidbody : Component
    {
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7f;

        /// <summary>Adds torque times one 0.02 s step, capped at maxAngularVelocity.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            // The torque goes straight into angularVelocity, with no inertia tensor and no turn
            // from local to world axes, and mode is ignored; Unity applies a relative torque about
            // the body's local axes during its physics step.
            angularVelocity += torque * 0.02f;
            if (angularVelocity.magnitude > maxAngularVelocity)
                angularVelocity = angularVelocity.normalized * maxAngularVelocity;
        }
    }
}
