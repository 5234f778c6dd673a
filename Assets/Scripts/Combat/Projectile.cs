/*
 * Spawns a primitive that animates and then destroys itself. Fire slides a small sphere between
 * two points over 0.14 seconds, and Ring grows a flat disc over 0.35 seconds. Neither one applies
 * damage.
 */
using UnityEngine;

namespace VeilWardens.Combat
{
    /// <summary>Short-lived visual burst or shot; destroys itself.</summary>
    public class Projectile : MonoBehaviour
    {
        Vector3 from, to;
        float t, duration;
        bool ring;
        float ringRadius;

        public static void Fire(Transform parent, Vector3 from, Vector3 to, Color color)
        {
            var go = Visuals.Prim(parent, "Shot", PrimitiveType.Sphere, from, Vector3.one * 0.28f, color, 0f);
            var p = go.AddComponent<Projectile>();
            p.from = from; p.to = to; p.duration = 0.14f;
        }

        public static void Ring(Transform parent, Vector3 center, float radius, Color color)
        {
            var go = Visuals.Prim(parent, "Burst", PrimitiveType.Cylinder, center + Vector3.up * 0.05f, new Vector3(0.5f, 0.03f, 0.5f), color, 0f);
            var p = go.AddComponent<Projectile>();
            p.ring = true; p.ringRadius = radius; p.duration = 0.35f;
        }

        void Update()
        {
            // t runs from 0 to 1 over duration, and the object is destroyed when it reaches 1.
            t += Time.deltaTime / duration;
            if (t >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            if (ring)
            {
                // A Unity cylinder at scale 1 is one unit across, so 2 × radius × √t reaches the
                // full radius at the end. The square root makes it grow fast and then slow; at t =
                // 0.25 it is already half size.
                float r = ringRadius * 2f * Mathf.Sqrt(t);
                transform.localScale = new Vector3(r, 0.03f, r);
            }
            else
            {
                transform.position = Vector3.Lerp(from, to, t);
            }
        }
    }
}
