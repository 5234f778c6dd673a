/*
 * Drives one wave enemy or stage boss. Init looks up base stats by kind, scales health and damage,
 * adds a Health component and builds a Puppet; Update then runs each frame. Update walks the enemy
 * toward its target on the ground plane and strikes the target's Health on a fixed cooldown once
 * close. It then pushes itself away from overlapping enemies that the runner lists and passes
 * facing and pose to the puppet. It does nothing once the runner is finished, the target is gone
 * or this enemy is dead.
 */
using UnityEngine;
using VeilWardens.Core;

namespace VeilWardens.Combat
{
    /// <summary>
    /// Wave enemies by kind. An enemy walks toward its target, strikes in melee range and
    /// keeps off the other enemies. Stage bosses share this component with scaled-up stats.
    /// </summary>
    public class EnemyAI : MonoBehaviour
    {
        public Health Health;
        public EnemyKind Kind;
        public string DisplayName;

        StageRunner runner;
        Transform target;
        Puppet puppet;
        float speed, damage, nextAttack, attackAnim, scale;

        const float AttackRange = 1.7f;
        const float Cooldown = 1.2f;

        /// <summary>
        /// Any kind without its own case, including the enum's default value, gets the Gloamling
        /// stats.
        /// </summary>
        public static EnemyStats StatsFor(EnemyKind k)
        {
            switch (k)
            {
                case EnemyKind.Cinderhound: return new EnemyStats { Name = "Cinderhound", Hp = 25, Speed = 5f, Damage = 5, Scale = 0.85f, Color = new Color(0.25f, 0.12f, 0.10f), Accent = new Color(1f, 0.5f, 0.1f) };
                case EnemyKind.Hollowshell: return new EnemyStats { Name = "Hollowshell", Hp = 80, Speed = 1.8f, Damage = 12, Scale = 1.3f, Color = new Color(0.88f, 0.85f, 0.75f), Accent = new Color(0.3f, 0.7f, 1f) };
                case EnemyKind.MarrowKing: return new EnemyStats { Name = "Marrow King", Hp = 600, Speed = 2.2f, Damage = 22, Scale = 2.3f, Color = new Color(0.8f, 0.78f, 0.7f), Accent = new Color(0.9f, 0.15f, 0.15f) };
                case EnemyKind.WeepingChoir: return new EnemyStats { Name = "Weeping Choir", Hp = 900, Speed = 2f, Damage = 20, Scale = 2.1f, Color = new Color(0.82f, 0.86f, 0.9f), Accent = new Color(0.3f, 0.85f, 0.95f) };
                case EnemyKind.Veilbearer: return new EnemyStats { Name = "Veilbearer", Hp = 1400, Speed = 2.4f, Damage = 28, Scale = 2.5f, Color = new Color(0.2f, 0.18f, 0.32f), Accent = new Color(0.7f, 0.4f, 1f) };
                default: return new EnemyStats { Name = "Gloamling", Hp = 30, Speed = 2.6f, Damage = 6, Scale = 0.95f, Color = new Color(0.22f, 0.1f, 0.32f), Accent = new Color(1f, 0.9f, 0.2f) };
            }
        }

        /// <summary>
        /// Must run before the first Update, which reads Health, runner and puppet. hpScale
        /// multiplies health fully but damage only partly: a Hollowshell at hpScale 2 gets 160
        /// health and 12 × (0.8 + 0.4) = 14.4 damage, while at hpScale 1 its damage stays 12.
        /// </summary>
        public void Init(EnemyKind kind, StageRunner owner, Transform player, float hpScale)
        {
            Kind = kind; runner = owner; target = player;
            var st = StatsFor(kind);
            DisplayName = st.Name;
            speed = st.Speed; damage = st.Damage * (0.8f + 0.2f * hpScale); scale = st.Scale;
            Health = gameObject.AddComponent<Health>();
            Health.Init(st.Hp * hpScale);
            puppet = Puppet.Create(transform, st.Name, new PuppetSpec { Body = st.Color, Accent = st.Accent, Hair = st.Color, Scale = scale, Weapon = "none", HasHair = false, GlowEyes = true, EyeColor = st.Accent });
        }

        /// <summary>
        /// Height above the root for placing things over the head; a Marrow King at scale 2.3 gives
        /// 2.1 × 2.3 + 0.3 = 5.13.
        /// </summary>
        public float HeadHeight => 2.1f * scale + 0.3f;

        void Update()
        {
            if (runner == null || runner.Finished || Health.Dead || target == null) return;

            Vector3 to = target.position - transform.position;
            // Height is dropped so distance and movement work on the ground plane only.
            to.y = 0;
            float d = to.magnitude;
            bool moving = false;

            // The chase stops at 85% of AttackRange, about 1.45 units, so the enemy halts a little
            // inside striking distance rather than at its edge.
            if (d > AttackRange * 0.85f)
            {
                transform.position += to / Mathf.Max(d, 0.001f) * speed * Time.deltaTime;
                moving = true;
            }
            else if (Time.time >= nextAttack)
            {
                // The hit goes straight to the target's Health; a target without Health only sees
                // the attack animation.
                nextAttack = Time.time + Cooldown;
                attackAnim = 1f;
                var h = target.GetComponent<Health>();
                if (h != null) h.Damage(damage);
            }

            // Keep off each other.
            foreach (var other in runner.EnemiesSnapshot())
            {
                if (other == this) continue;
                Vector3 push = transform.position - other.transform.position;
                push.y = 0;
                float pd = push.magnitude;
                // Only enemies closer than 0.9 × this enemy's scale push it, at 2 units per
                // second. The lower bound skips exact overlaps, where the direction is undefined.
                // The push comes after the chase move, so crowds spread out while still advancing.
                if (pd < 0.9f * scale && pd > 0.0001f)
                    transform.position += (push / pd) * 2f * Time.deltaTime;
            }

            // attackAnim falls from 1 to 0 over 0.3 seconds and drives the puppet's strike swing.
            attackAnim = Mathf.MoveTowards(attackAnim, 0f, Time.deltaTime / 0.3f);
            puppet.Face(to.x);
            // Faster enemies get a faster gait: a Cinderhound at speed 5 animates at 5/3 ≈ 1.67.
            puppet.Animate(moving, attackAnim, speed / 3f);
        }
    }

}
