/*
 * Builds a blocky figure from Unity primitives under a child Visual object and animates it. Create
 * adds the component, and Build stacks legs, torso, head, arms and a weapon. Limbs hang on pivot
 * transforms at hip and shoulder, so rotating a pivot swings the whole limb. Owners then call Face
 * each frame to turn left or right, and Animate to swing limbs, raise the attack arm and bob the
 * body. Sizes are authored at scale 1 and multiplied through Visual's localScale.
 */
using UnityEngine;

namespace VeilWardens.Combat
{
    /// <summary>
    /// A figurine of chunky stacked-primitive body parts animated with simple
    /// run/attack swings.
    /// </summary>
    public class Puppet : MonoBehaviour
    {
        /// <summary>
        /// Animate also reads this to scale the body bob.
        /// </summary>
        public float Scale { get; private set; } = 1f;

        Transform visual;
        Transform armL, armR, legL, legR, head;
        float phase;

        public static Puppet Create(Transform parent, string name, PuppetSpec s)
        {
            var go = new GameObject(name + "_Puppet");
            go.transform.SetParent(parent, false);
            var p = go.AddComponent<Puppet>();
            p.Build(s);
            return p;
        }

        void Build(PuppetSpec s)
        {
            // A zero or negative scale falls back to 1, so the figure is never flattened or
            // mirrored.
            Scale = s.Scale <= 0 ? 1f : s.Scale;
            visual = new GameObject("Visual").transform;
            visual.SetParent(transform, false);
            visual.localScale = Vector3.one * Scale;

            var skin = new Color(0.93f, 0.74f, 0.6f);
            // Multiplying a Color also scales its alpha, so alpha is reset to keep the legs
            // opaque.
            var dark = s.Body * 0.7f; dark.a = 1f;

            // Legs.
            legL = Pivot("LegL", new Vector3(-0.15f, 0.85f, 0));
            legR = Pivot("LegR", new Vector3(0.15f, 0.85f, 0));
            foreach (var lp in new[] { legL, legR })
            {
                // The leg cube hangs 0.4 below its hip pivot, so rotating the pivot swings the leg
                // from the top.
                Visuals.Prim(lp, "Leg", PrimitiveType.Cube, new Vector3(0, -0.4f, 0), new Vector3(0.2f, 0.8f, 0.22f), dark);
                Visuals.Prim(lp, "Boot", PrimitiveType.Cube, new Vector3(0, -0.82f, 0.05f), new Vector3(0.24f, 0.14f, 0.34f), s.Accent);
            }

            // Torso.
            Visuals.Prim(visual, "Torso", PrimitiveType.Cube, new Vector3(0, 1.2f, 0), new Vector3(0.62f, 0.7f, 0.34f), s.Body);
            Visuals.Prim(visual, "Belt", PrimitiveType.Cube, new Vector3(0, 0.92f, 0), new Vector3(0.66f, 0.1f, 0.38f), s.Accent);
            Visuals.Prim(visual, "Coat", PrimitiveType.Cube, new Vector3(0, 0.75f, 0), new Vector3(0.66f, 0.28f, 0.4f), s.Body);
            Visuals.Prim(visual, "Collar", PrimitiveType.Cube, new Vector3(0, 1.52f, 0), new Vector3(0.5f, 0.12f, 0.36f), s.Accent);

            // Head.
            head = new GameObject("Head").transform;
            // The head is its own transform so Animate can tilt it separately from the torso.
            head.SetParent(visual, false);
            head.localPosition = new Vector3(0, 1.78f, 0);
            Visuals.Prim(head, "Face", PrimitiveType.Sphere, Vector3.zero, new Vector3(0.44f, 0.46f, 0.44f), skin);
            if (s.HasHair)
            {
                Visuals.Prim(head, "Hair", PrimitiveType.Sphere, new Vector3(0, 0.06f, -0.04f), new Vector3(0.5f, 0.46f, 0.5f), s.Hair);
                Visuals.Prim(head, "Fringe", PrimitiveType.Cube, new Vector3(0, 0.1f, 0.2f), new Vector3(0.44f, 0.12f, 0.1f), s.Hair);
            }
            // Glowing eyes take the spec's colour; all other puppets get near-black eyes.
            var eye = s.GlowEyes ? s.EyeColor : new Color(0.1f, 0.1f, 0.15f);
            Visuals.Prim(head, "EyeL", PrimitiveType.Cube, new Vector3(-0.1f, 0.03f, 0.21f), new Vector3(0.08f, 0.05f, 0.04f), eye, 0f);
            Visuals.Prim(head, "EyeR", PrimitiveType.Cube, new Vector3(0.1f, 0.03f, 0.21f), new Vector3(0.08f, 0.05f, 0.04f), eye, 0f);

            // Arms.
            armL = Pivot("ArmL", new Vector3(-0.42f, 1.46f, 0));
            // Shoulder pivots sit at 1.46, and the arm and hand hang below them like the legs.
            armR = Pivot("ArmR", new Vector3(0.42f, 1.46f, 0));
            foreach (var ap in new[] { armL, armR })
            {
                Visuals.Prim(ap, "Arm", PrimitiveType.Cube, new Vector3(0, -0.3f, 0), new Vector3(0.16f, 0.6f, 0.18f), s.Body);
                Visuals.Prim(ap, "Hand", PrimitiveType.Sphere, new Vector3(0, -0.66f, 0), new Vector3(0.18f, 0.18f, 0.18f), skin);
            }

            // The weapon comes last because it attaches to the arm pivots, which must already
            // exist.
            BuildWeapon(s);
        }

        void BuildWeapon(PuppetSpec s)
        {
            var steel = new Color(0.6f, 0.82f, 0.98f);
            // Weapon parts are parented to arm pivots so they swing with the arm. A weapon string
            // with no case, such as the "none" that enemies pass, adds nothing.
            switch (s.Weapon)
            {
                case "sword":
                    // Offsets along local +z put the blade in front of the hand, on the side that
                    // Face turns toward ±x.
                    Visuals.Prim(armR, "Blade", PrimitiveType.Cube, new Vector3(0, -0.66f, 0.7f), new Vector3(0.07f, 0.1f, 1.3f), steel);
                    Visuals.Prim(armR, "Guard", PrimitiveType.Cube, new Vector3(0, -0.66f, 0.1f), new Vector3(0.34f, 0.07f, 0.08f), s.Accent);
                    break;
                case "daggers":
                    Visuals.Prim(armR, "DaggerR", PrimitiveType.Cube, new Vector3(0, -0.66f, 0.4f), new Vector3(0.06f, 0.09f, 0.65f), steel);
                    Visuals.Prim(armL, "DaggerL", PrimitiveType.Cube, new Vector3(0, -0.66f, 0.4f), new Vector3(0.06f, 0.09f, 0.65f), steel);
                    break;
                case "hammer":
                    Visuals.Prim(armR, "Handle", PrimitiveType.Cube, new Vector3(0, -0.66f, 0.6f), new Vector3(0.1f, 0.1f, 1.3f), new Color(0.4f, 0.28f, 0.18f));
                    Visuals.Prim(armR, "Head", PrimitiveType.Cube, new Vector3(0, -0.66f, 1.3f), new Vector3(0.5f, 0.42f, 0.5f), s.Accent);
                    break;
                case "bow":
                    Visuals.Prim(armL, "Bow", PrimitiveType.Cube, new Vector3(0, -0.66f, 0.2f), new Vector3(0.06f, 1.5f, 0.08f), new Color(0.85f, 0.85f, 0.9f));
                    Visuals.Prim(armL, "String", PrimitiveType.Cube, new Vector3(0, -0.66f, 0.05f), new Vector3(0.02f, 1.4f, 0.02f), s.Accent, 0f);
                    break;
            }
        }

        Transform Pivot(string name, Vector3 pos)
        {
            var g = new GameObject(name).transform;
            g.SetParent(visual, false);
            g.localPosition = pos;
            return g;
        }

        /// <summary>Orient toward a world-space x direction (+1 right, -1 left).</summary>
        public void Face(float dir)
        {
            // A yaw of +90° turns the puppet's local forward (+z) to world +x. Blending 12 ×
            // deltaTime each frame eases the turn, whereas FaceInstant snaps.
            var target = Quaternion.Euler(0, dir >= 0 ? 90f : -90f, 0);
            transform.localRotation = Quaternion.Slerp(transform.localRotation, target, 12f * Time.deltaTime);
        }

        public void FaceInstant(float dir) => transform.localRotation = Quaternion.Euler(0, dir >= 0 ? 90f : -90f, 0);

        public void Animate(bool moving, float attack, float speed = 1f)
        {
            // While moving, phase advances 9 × speed radians per second to drive the gait; at rest
            // it advances 2 per second for a slow idle sway.
            phase += Time.deltaTime * (moving ? 9f * speed : 2f);
            // Legs swing ±38° in opposite directions. While moving the arms counter-swing, and at
            // rest they sway ±3°.
            float swing = moving ? Mathf.Sin(phase) * 38f : 0f;
            legL.localRotation = Quaternion.Euler(swing, 0, 0);
            legR.localRotation = Quaternion.Euler(-swing, 0, 0);
            armL.localRotation = Quaternion.Euler(moving ? -swing : Mathf.Sin(phase) * 3f, 0, -6f);

            // attack counts down from 1 to 0, and sin(attack × π) peaks at 0.5. The right arm
            // therefore rises from −10° to −135° at mid-strike and returns; at attack 0 the term
            // is dropped.
            float atkSwing = attack > 0 ? Mathf.Lerp(-10f, -135f, Mathf.Sin(attack * Mathf.PI)) : 0f;
            armR.localRotation = Quaternion.Euler((moving ? swing : -Mathf.Sin(phase) * 3f) + atkSwing, 0, 6f);

            // While moving, the body hops by |sin| up to 0.08; at rest it sways ±0.015. The bob is
            // multiplied by Scale because Visual's localPosition is not affected by its own
            // localScale.
            float bob = moving ? Mathf.Abs(Mathf.Sin(phase)) * 0.08f : Mathf.Sin(phase) * 0.015f;
            visual.localPosition = new Vector3(0, bob * Scale, 0);
            // The head tips forward 4° while moving.
            head.localRotation = Quaternion.Euler(moving ? 4f : 0f, 0, 0);
        }
    }

}
