// Stand-in for the Unity engine (not the engine itself): scene objects, components and the
// Transform hierarchy. There is no renderer, physics or asset database; the frame loop that runs
// the behaviours is in Runtime.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// Objects have no active state and behaviours no enabled flag, so every live behaviour gets
    /// its messages, unlike Unity, which skips inactive objects and disabled behaviours.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
        /// <summary>The delay is in scaled game time; the destroy itself lands at the end of a frame.</summary>
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)go.Clone(null);
            throw new NotSupportedException("the stand-in instantiates only GameObjects");
        }

        public static T FindAnyObjectByType<T>() where T : Object =>
            Engine.Live.SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().FirstOrDefault(o => !o.destroyed);

        /// <summary>One scene only: nothing to do.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Any string can be set as a tag here, where Unity throws for a tag not defined in the
        /// project.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform { get; }
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.Live.Add(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // The primitive gets a plain Renderer and Collider, where Unity adds a MeshFilter, a
            // MeshRenderer and a collider fitting the shape.
            var go = new GameObject(type.ToString());
            go.AddComponent<Renderer>();
            go.AddComponent<Collider>();
            return go;
        }

        /// <summary>Awake runs inside this call.</summary>
        public T AddComponent<T>() where T : Component
        {
            var c = Activator.CreateInstance<T>();
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.Attach(b);
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault(c => !c.destroyed);

        public T[] GetComponentsInChildren<T>() where T : Component =>
            components.OfType<T>().Where(c => !c.destroyed)
                .Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();

        internal GameObject Clone(Transform parent)
        {
            var go = new GameObject(parent == null ? name + "(Clone)" : name) { tag = tag };
            go.transform.SetParent(parent, false);
            go.transform.localPosition = transform.localPosition;
            go.transform.localRotation = transform.localRotation;
            go.transform.localScale = transform.localScale;
            foreach (var c in components.Skip(1))
            {
                // A member-wise copy keeps fields that point at the original's own objects and
                // components, where Unity's Instantiate points them at the matching parts of the
                // copy.
                var copy = c.Copy();
                copy.gameObject = go;
                go.components.Add(copy);
                // Awake runs as each copy is attached, before later components and children exist,
                // whereas Unity sends Awake only after the whole copy is built.
                if (copy is MonoBehaviour b) Engine.Attach(b);
            }
            foreach (var child in transform.children.ToList()) child.gameObject.Clone(go.transform);
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal Action update, lateUpdate, onGUI;

        /// <summary>Runs the routine up to its first yield at once; it ends with this object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal N.Matrix4x4 LocalToWorld
        {
            get
            {
                var local = N.Matrix4x4.CreateScale(localScale.Num) * N.Matrix4x4.CreateFromQuaternion(localRotation.q)
                    * N.Matrix4x4.CreateTranslation(localPosition.Num);
                return parent == null ? local : local * parent.LocalToWorld;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : Vector3.From(N.Vector3.Transform(localPosition.Num, parent.LocalToWorld));
            set
            {
                if (parent == null) { localPosition = value; return; }
                N.Matrix4x4.Invert(parent.LocalToWorld, out var inverse);
                localPosition = Vector3.From(N.Vector3.Transform(value.Num, inverse));
            }
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : new Quaternion(N.Quaternion.Inverse(parent.rotation.q) * value.q);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }
    }

    public class Camera : Behaviour
    {
        const float FieldOfView = 60f;
        public Color backgroundColor;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

        /// <summary>The first live camera whose object is tagged "MainCamera".</summary>
        public static Camera main =>
            Engine.Live.Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        /// <summary>Pixels from the bottom left; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = Vector3.From(N.Vector3.Transform((p - transform.position).Num, N.Quaternion.Inverse(transform.rotation.q)));
            float half = (float)Math.Tan(FieldOfView * Math.PI / 360.0) * v.z;
            float aspect = (float)Screen.width / Screen.height;
            return new Vector3((v.x / (half * aspect) + 1f) * 0.5f * Screen.width, (v.y / half + 1f) * 0.5f * Screen.height, v.z);
        }
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
    }

    public class AudioListener : Behaviour { }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class Collider : Component { }

    public class Shader : Object
    {
        /// <summary>There are no shader files: every built-in name is found, with no properties.</summary>
        public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Only _Color is reported, whatever the shader, where Unity answers from the shader's
        /// properties.
        /// </summary>
        public bool HasProperty(string property) => property == "_Color";
        /// <summary>There is no renderer to read the value.</summary>
        public void SetFloat(string property, float value) { }
    }

    public static class Resources
    {
        /// <summary>There are no asset files: nothing is found.</summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }

        /// <summary>There is no renderer to read the pixels.</summary>
        public void SetPixels(Color[] colors) { }
        public void Apply() { }

        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4, TextureFormat.RGBA32, false);
    }
}
