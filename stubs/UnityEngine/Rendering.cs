// Stand-in for the Unity engine's rendering, animation and UI parts (UnityEngine, UnityEngine.UI).
// Not a renderer: each part keeps the values set on it, for the plug-in and the host to read back.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Material : Object
    {
        public Texture mainTexture;
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        // What was set, for the host to read: bools and floats by name, triggers in order.
        public Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public Dictionary<string, float> floats = new Dictionary<string, float>();
        public List<string> triggers = new List<string>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public class ParticleSystem : Component
    {
        internal float shapeRadius;
        public bool isPlaying = true;

        public ShapeModule shape => new ShapeModule { system = this };
        public void Stop() => isPlaying = false;

        // A view onto its system: what is written goes through to it.
        public struct ShapeModule
        {
            internal ParticleSystem system;
            public float radius { get => system.shapeRadius; set => system.shapeRadius = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material[] slots = new Material[0];

        public Material[] materials { get => slots.ToArray(); set => slots = value.ToArray(); }
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = new Color(1, 1, 1);
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = new Color(1, 1, 1);
    }
}
