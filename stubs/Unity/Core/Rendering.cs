// Stand-in for Unity (UnityEngine): lets the plug-in run here; not the engine.
// Renderers, lights, particles, audio and the animator as plain components holding their state; nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => m_Materials.FirstOrDefault(); set => m_Materials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }

        // Reading material gives this renderer its own copy of the first material, as in Unity.
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
                if (!m_Materials[0].name.EndsWith(" (Instance)")) m_Materials[0] = new Material(m_Materials[0]) { name = m_Materials[0].name + " (Instance)" };
                return m_Materials[0];
            }
            set => sharedMaterial = value;
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public Material trailMaterial { get; set; }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
    }

    public sealed class LODGroup : Component { }
    public sealed class Light : Behaviour { }

    public sealed class ParticleSystem : Component
    {
        private float m_Duration = 5f;
        private MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);

        public MainModule main => new MainModule(this);

        // Writes go through to the particle system, as with Unity's module structs.
        public struct MainModule
        {
            private readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }

            public float duration { get => m_ps.m_Duration; set => m_ps.m_Duration = value; }
            public MinMaxCurve startLifetime { get => m_ps.m_StartLifetime; set => m_ps.m_StartLifetime = value; }
        }

        public struct MinMaxCurve
        {
            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
        }
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Tag;

        public int shortNameHash => m_Name;
        public int tagHash => m_Tag;
    }

    // Layer states as plain data; no clips play. Play sets a layer's state, CrossFade the state it blends
    // into; SetStateTag gives a state the tag that an animator controller would.
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, AnimatorStateInfo> m_current = new Dictionary<int, AnimatorStateInfo>(), m_next = new Dictionary<int, AnimatorStateInfo>();
        private readonly Dictionary<int, int> m_stateTags = new Dictionary<int, int>();

        public float speed { get; set; } = 1f;

        // A deterministic 32-bit hash (FNV-1a) of the name.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name ?? "") hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        public void SetStateTag(string stateName, string tag) => m_stateTags[StringToHash(stateName)] = StringToHash(tag);

        public void Play(string stateName, int layer = -1)
        {
            m_current[Math.Max(0, layer)] = State(stateName);
            m_next.Remove(Math.Max(0, layer));
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => m_next[Math.Max(0, layer)] = State(stateName);

        private AnimatorStateInfo State(string stateName)
        {
            int hash = StringToHash(stateName);
            return new AnimatorStateInfo { m_Name = hash, m_Tag = m_stateTags.TryGetValue(hash, out int tag) ? tag : 0 };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_current.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default;
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => m_next.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default;
    }

    // Only named by the plug-in (a using static); no buffer work is done here.
    public sealed class GraphicsBuffer { }
}
