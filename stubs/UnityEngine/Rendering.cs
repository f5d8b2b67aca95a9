// Stand-in for the Unity engine, written for this project: renderers, meshes, materials, shaders,
// compute shaders, cameras, canvases, textures and animators keep what is set, and nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
        }

        /// <summary>
        /// The body is empty and the mesh has no normals, whereas Unity computes vertex normals
        /// from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class Shader : Object
    {
        // Kept for the life of the process, as Unity's ids are, since games cache them in static fields.
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>One of the shaders that the host added, or null.</summary>
        public static Shader Find(string name) { return Engine.FindShader(name); }

        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        public Shader shader;
        public int renderQueue = 2000;

        public Material(Shader shader) { this.shader = shader; }

        public void SetFloat(string name, float value) { properties[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { properties[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { object v; return properties.TryGetValue(nameID, out v) ? (float)v : 0f; }
        public void SetColor(string name, Color value) { properties[Shader.PropertyToID(name)] = value; }
        public Color GetColor(string name) { object v; return properties.TryGetValue(Shader.PropertyToID(name), out v) ? (Color)v : default(Color); }
        public void SetBuffer(string name, ComputeBuffer value) { properties[Shader.PropertyToID(name)] = value; }
        /// <summary>
        /// Unlike Unity, this always reports success and never returns false for a pass that cannot
        /// render.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public static class Graphics
    {
        public static void DrawProcedural(MeshTopology topology, int vertexCount, int instanceCount) { }
    }

    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>Keeps its parameters and bound buffers by name; Dispatch runs nothing, the kernel being a GPU asset.</summary>
    public class ComputeShader : Object
    {
        readonly List<string> kernels = new List<string>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<(int, string), ComputeBuffer> buffers = new Dictionary<(int, string), ComputeBuffer>();

        public int FindKernel(string name)
        {
            // Unity throws an ArgumentException for a kernel name the shader lacks. Here any name
            // is accepted and gets the next free index.
            if (!kernels.Contains(name)) kernels.Add(name);
            return kernels.IndexOf(name);
        }

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { buffers[(kernelIndex, name)] = buffer; }
        public ComputeBuffer GetBuffer(int kernelIndex, string name) { ComputeBuffer b; return buffers.TryGetValue((kernelIndex, name), out b) ? b : null; }
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetFloats(string name, params float[] value) { values[name] = value; }
        public void SetInt(string name, int value) { values[name] = value; }
        public void SetBool(string name, bool value) { values[name] = value; }
        public object GetValue(string name) { object v; return values.TryGetValue(name, out v) ? v : null; }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }

    /// <summary>Keeps the last data set, element by element, and gives it back.</summary>
    public class ComputeBuffer
    {
        Array data;

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
            this.stride = stride;
        }

        public int count { get; private set; }
        public int stride { get; private set; }

        public void SetData(Array source)
        {
            if (data == null || data.GetType() != source.GetType()) data = Array.CreateInstance(source.GetType().GetElementType(), count);
            Array.Copy(source, data, Math.Min(count, source.Length));
        }

        public void GetData(Array destination)
        {
            // Unity copies raw elements between arrays of different types with the same stride.
            // Here a destination of another array type than the last SetData is left unchanged.
            if (data != null && data.GetType() == destination.GetType())
                Array.Copy(data, destination, Math.Min(data.Length, destination.Length));
        }

        public void Release() { data = null; }
    }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        public int width, height, depth;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;

        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>The screen maps onto a unit square around the camera's position, z being the distance.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + new Vector3(position.x / Screen.width - 0.5f, position.y / Screen.height - 0.5f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = position - transform.position;
            return new Vector3((p.x + 0.5f) * Screen.width, (p.y + 0.5f) * Screen.height, p.z);
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) { return state == name; }
    }

    /// <summary>Keeps its parameters; its current state is the one last given to Play.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        [NonSerialized] string state = "";
        public AnimatorUpdateMode updateMode;

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { bool v; return parameters.TryGetValue(name, out v) && v; }
        public void SetTrigger(string name) { parameters[name] = true; }
        public void Play(string stateName) { state = stateName; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { state = state }; }
    }
}
