// Stand-in for the Unity engine, not Unity itself: cameras, meshes with blend shapes, and asset bundles
// in the stand-in's own plain text format (see README), read through WWW from file:// URLs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        public float depth { get; set; }

        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public Color backgroundColor { get; set; }
    }

    public class Mesh : Object
    {
        internal string[] blendShapeNames = new string[0];

        public int blendShapeCount => blendShapeNames.Length;

        public string GetBlendShapeName(int shapeIndex) => blendShapeNames[shapeIndex];
    }

    public class SkinnedMeshRenderer : Component
    {
        float[] weights = new float[0];

        Mesh mesh;

        public Mesh sharedMesh
        {
            get => mesh;
            set
            {
                mesh = value;
                weights = new float[value.blendShapeCount];
            }
        }

        public float GetBlendShapeWeight(int index) => weights[index];

        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }

    public class WWW
    {
        public string error { get; }

        public AssetBundle assetBundle { get; }

        // file:// URLs only; the file is read here, so the request is done once made.
        public WWW(string url)
        {
            try
            {
                assetBundle = AssetBundle.Read(File.ReadAllLines(url.Substring("file://".Length)));
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }

    public class AssetBundle
    {
        readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>
        /// One GameObject a line, indented two spaces a level under its parent; after its name, each
        /// component behind a '|': "SkinnedMeshRenderer mesh shape…" or "Type field=EnumValue…".
        /// Blank lines and lines starting with '#' are skipped. The objects stay outside the scene.
        /// </summary>
        internal static AssetBundle Read(string[] lines)
        {
            var bundle = new AssetBundle();
            var path = new List<GameObject>();
            foreach (var line in lines.Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")))
            {
                var depth = (line.Length - line.TrimStart().Length) / 2;
                var parts = line.Split('|');
                var go = new GameObject(parts[0].Trim(), false);
                if (depth == 0)
                    bundle.roots.Add(go);
                else
                    go.transform.SetParent(path[depth - 1].transform);
                path.RemoveRange(depth, path.Count - depth);
                path.Add(go);
                foreach (var part in parts.Skip(1))
                    AddComponent(go, part.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            return bundle;
        }

        static void AddComponent(GameObject go, string[] words)
        {
            if (words[0] == "SkinnedMeshRenderer")
            {
                go.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = words[1], blendShapeNames = words.Skip(2).ToArray() };
                return;
            }
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(words[0])).First(t => t != null);
            var component = go.AddComponent(type);
            foreach (var pair in words.Skip(1).Select(w => w.Split('=')))
            {
                var field = type.GetField(pair[0]);
                field.SetValue(component, Enum.Parse(field.FieldType, pair[1]));
            }
        }

        public Object[] LoadAllAssets() => roots.ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                roots.ForEach(Object.Destroy);
        }
    }
}
