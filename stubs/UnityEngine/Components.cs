// Stand-in for the Unity engine: the components that src/ uses. Nothing is drawn and nothing is heard.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        public static Camera main => Engine.Find<Camera>().FirstOrDefault();

        /// <summary>
        /// Screen units are world units.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>
    /// There are no speakers: Play writes one line naming the clip and its volume.
    /// </summary>
    public class AudioSource : Component
    {
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
        public bool playOnAwake = true;
        public bool loop;
        public AudioClip clip;
        private float end;

        public bool isPlaying => Time.time < end;

        public void Play()
        {
            end = Time.time + clip.length;
            Engine.Print(FormattableString.Invariant($"play {clip.name} at volume {volume}"));
        }

        public void Stop() => end = 0f;
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public bool enabled = true;
    }

    public class LineRenderer : Component
    {
        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public Vector3 GetPosition(int index) => positions[index];

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class ParticleSystem : Component
    {
        private MinMaxCurve startSpeed;
        private MinMaxCurve rateOverTime;

        /// <summary>
        /// How many particles Emit was asked for so far.
        /// </summary>
        public int emitted;

        public MainModule main => new() { system = this };
        public EmissionModule emission => new() { system = this };

        public void Emit(int count) => emitted += count;

        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float constant) => new() { constant = constant };
        }

        // The modules write through to their system.
        public struct MainModule
        {
            internal ParticleSystem system;

            public MinMaxCurve startSpeed
            {
                get => system.startSpeed;
                set => system.startSpeed = value;
            }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;

            public MinMaxCurve rateOverTime
            {
                get => system.rateOverTime;
                set => system.rateOverTime = value;
            }
        }
    }
}
