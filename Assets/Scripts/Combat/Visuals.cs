/*
 * Builds the colored primitive geometry used for scenery and figures. Prim creates a primitive
 * without a collider and gives it a fresh material from Mat, whose shader is looked up once
 * through a fallback chain and then cached in a static field. TryModel loads an optional prefab
 * instead, and Hex parses color strings.
 */
using UnityEngine;

namespace VeilWardens.Combat
{
    /// <summary>Primitive and material helpers shared by combatants and scenery.</summary>
    public static class Visuals
    {
        /// <summary>
        /// Cached after the first successful lookup; each call repeats the lookup until one
        /// succeeds.
        /// </summary>
        private static Shader toon;

        static Shader ToonShader()
        {
            // Tries the Toon resource first, then two built-in shaders, and returns null if all
            // three fail.
            if (toon == null) toon = Resources.Load<Shader>("Toon");
            if (toon == null) toon = Shader.Find("Unlit/Color");
            if (toon == null) toon = Shader.Find("Sprites/Default");
            return toon;
        }

        /// <summary>A single-color toon material, optionally with the soft ink outline.</summary>
        public static Material Mat(Color color, float outline = 0.025f)
        {
            // Each call creates a new material, so every primitive gets its own instance.
            Material m = new Material(ToonShader());
            m.color = color;
            // The outline is set only when the shader exposes that property, so other shaders are
            // left as they are.
            if (m.HasProperty("_Outline")) m.SetFloat("_Outline", outline);
            return m;
        }

        public static GameObject Prim(Transform parent, string name, PrimitiveType type, Vector3 localPos, Vector3 scale, Color color, float outline = 0.025f)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            go.name = name;
            Collider col = go.GetComponent<Collider>();
            // Removing the collider keeps the primitive purely visual; Destroy takes effect at the
            // end of the frame.
            if (col != null) Object.Destroy(col);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = scale;
            go.GetComponent<Renderer>().sharedMaterial = Mat(color, outline);
            return go;
        }

        /// <summary>Drop in Assets/Resources/Characters/&lt;name&gt;.prefab to skin an enemy with a real model.</summary>
        public static GameObject TryModel(string resourceName)
        {
            GameObject prefab = Resources.Load<GameObject>("Characters/" + resourceName);
            if (prefab == null) return null;
            // The copy is created unparented, and placing it is left to the caller.
            GameObject go = Object.Instantiate(prefab);
            // Drop any asset colliders from the model.
            foreach (Collider col in go.GetComponentsInChildren<Collider>()) Object.Destroy(col);
            return go;
        }

        /// <summary>
        /// A string that cannot be parsed gives magenta.
        /// </summary>
        public static Color Hex(string hex) => ColorUtility.TryParseHtmlString(hex, out Color c) ? c : Color.magenta;
    }
}
