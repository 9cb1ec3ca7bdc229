// Stand-in for the Unity engine's asset loading (UnityEngine): Resources holds the game's own
// prefabs, and AssetBundle reads the plug-in's placeholder bundle, a text file with one asset or
// part a line (see src/akali). What either returns is a prefab and never runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : Object => prefabs.TryGetValue(path, out var found) ? found as T : null;
    }

    public class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(a => a.name == name);
        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();

        // Each line: a kind and its words; a line indented one space deeper than a GameObject line
        // belongs to that object, a GameObject line so indented is its child.
        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var objects = new List<GameObject>();
            foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n'))
            {
                var words = line.Trim().Split(' ');
                if (words[0] == "" || words[0] == "#") continue;
                var depth = line.Length - line.TrimStart().Length;
                var owner = depth > 0 ? objects[depth - 1] : null;
                var args = words.Skip(1).ToArray();
                switch (words[0])
                {
                    case "Sprite":
                        bundle.assets.Add(new Sprite { name = args[0], texture = new Texture2D { name = args[0] } });
                        break;
                    case "Material":
                        bundle.assets.Add(new Material { name = args[0], mainTexture = new Texture2D { name = args[0] } });
                        break;
                    case "GameObject":
                        var go = owner == null ? new GameObject(args[0], false) : owner.AddChild(args[0]);
                        if (owner == null) bundle.assets.Add(go);
                        objects.RemoveRange(depth, objects.Count - depth);
                        objects.Add(go);
                        break;
                    case "Animator":
                        owner.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
                        {
                            animationClips = args.Select(a => a.Split(':'))
                                .Select(c => new AnimationClip { name = c[0], length = Number(c[1]) }).ToArray()
                        };
                        break;
                    case "SkinnedMeshRenderer":
                        owner.AddComponent<SkinnedMeshRenderer>().materials = args.Select(a => bundle.LoadAsset<Material>(a)).ToArray();
                        break;
                    case "MeshRenderer":
                        owner.AddComponent<MeshRenderer>();
                        break;
                    case "SpriteRenderer":
                        owner.AddComponent<SpriteRenderer>();
                        break;
                    case "ParticleSystem":
                        owner.AddComponent<ParticleSystem>().shapeRadius = Number(args[0]);
                        break;
                    case "Image":
                        owner.AddComponent<UI.Image>().color = new Color(Number(args[0]), Number(args[1]), Number(args[2]), Number(args[3]));
                        break;
                    default:
                        throw new InvalidDataException("Unknown asset line: " + line);
                }
            }
            return bundle;
        }

        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
    }
}
