// Stand-in for Unity's camera, renderers and sound (UnityEngine): they keep their state, and print or record what a player would see and hear.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private const float aspect = 16f / 9f;

        /// <summary>Vertical, in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;

        /// <summary>The enabled camera tagged "MainCamera".</summary>
        public static Camera main => EngineLoop.components.OfType<Camera>().FirstOrDefault(camera => camera.enabled && camera.gameObject.tag == "MainCamera");

        /// <summary>x and y run 0..1 across the view; z is the distance along the camera's forward.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z;
            return new Vector3(0.5f + 0.5f * p.x / (halfHeight * aspect), 0.5f + 0.5f * p.y / halfHeight, p.z);
        }
    }

    public class ParticleSystem : Component
    {
        private bool emissionEnabled = true;

        public bool isPlaying { get; private set; }
        public EmissionModule emission => new EmissionModule(this);

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        /// <summary>Writes through to its particle system.</summary>
        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get => system.emissionEnabled;
                set => system.emissionEnabled = value;
            }
        }
    }

    public class TrailRenderer : Component
    {
        public bool emitting { get; set; } = true;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;

        public void Play() => Console.WriteLine($"[sound] {clip.name}{(loop ? " (loop)" : "")} at {transform.position}, volume {volume:F2}");
    }

    /// <summary>Records what is drawn, for the host to show.</summary>
    public static class Gizmos
    {
        public static readonly List<string> Drawn = new List<string>();

        public static Color color { get; set; }

        public static void DrawRay(Vector3 from, Vector3 direction) => Drawn.Add($"ray from {from} along {direction} {color}");
        public static void DrawLine(Vector3 from, Vector3 to) => Drawn.Add($"line from {from} to {to} {color}");
        public static void DrawWireSphere(Vector3 center, float radius) => Drawn.Add($"wire sphere at {center} radius {radius:F2} {color}");
    }
}
