/*
 * Turns keyboard input into movement, attacks and a skill for the player's fighter. Build copies
 * speed, range, cooldowns and damage from the character definition and state, adds Health and
 * creates the Puppet. Update then moves the fighter inside the runner's arena, picks a facing,
 * calls Attack or Skill when their cooldowns allow, and animates. Hits go directly to enemy Health
 * components taken from the runner's snapshot. A ranged shot is only visual.
 */
using System;
using UnityEngine;
using VeilWardens.Core;

namespace VeilWardens.Combat
{
    /// <summary>
    /// Side-scrolling fighter. WASD/arrows move, Space/J attacks, Q/K skill.
    /// Long-range characters shoot at the nearest enemy; melee characters hit
    /// every enemy ahead within range.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        public Health Health;
        public StageRunner Runner;
        public CharacterDef Def;

        float speed, attackRange, attackDamage, attackCooldown;
        float skillCooldown, skillDamage, skillRadius;
        float nextAttack, nextSkill, attackAnim;
        Puppet puppet;

        public string DisplayName => Def.Name.Split(' ')[0];
        /// <summary>
        /// Fraction of the skill cooldown that has passed: with an 8 second cooldown and 2 seconds
        /// left it is 1 − 2/8 = 0.75. Before the first use nextSkill is 0, so the value clamps to
        /// 1.
        /// </summary>
        public float SkillReady => Mathf.Clamp01(1f - ((nextSkill - Time.time) / skillCooldown));
        public string SkillName => Def.SkillName;

        /// <summary>
        /// Any id not listed here gets a sword.
        /// </summary>
        public static string WeaponKind(string id) => id == "maelis" ? "daggers" : id == "oren" ? "hammer" : id == "isolde" ? "bow" : "sword";

        /// <summary>Build from a CharacterDef + CharacterState.</summary>
        public void Build(CharacterDef def, CharacterState st)
        {
            // Must be called before the first Update, which reads Health and puppet. Skill damage
            // is derived from attack damage, so a SkillMult of 2.5 on 40 attack gives 100.
            Def = def;
            speed = def.Speed;
            attackRange = def.Range;
            attackCooldown = def.Cooldown;
            attackDamage = CharacterService.Atk(def, st);
            skillDamage = attackDamage * def.SkillMult;
            skillRadius = def.SkillRadius;
            skillCooldown = def.SkillCooldown;
            Health = gameObject.AddComponent<Health>();
            Health.Init(CharacterService.Hp(def, st));

            var spec = new PuppetSpec
            {
                Body = Visuals.Hex(def.BodyColor),
                Accent = Visuals.Hex(def.AccentColor),
                Hair = Visuals.Hex(def.HairColor),
                Scale = def.Id == "oren" ? 1.12f : 1f,
                Weapon = WeaponKind(def.Id),
                HasHair = true
            };
            puppet = Puppet.Create(transform, def.Id, spec);
            // Starts facing right at once instead of turning in over the first frames.
            puppet.FaceInstant(1f);
        }

        /// <summary>
        /// Kept between frames so the last facing holds when there is no input and no enemy in
        /// range.
        /// </summary>
        float facing = 1f;

        void Update()
        {
            if (Runner == null || Runner.Finished || Health.Dead) return;

            float h = Input.GetAxisRaw("Horizontal");
            float v = Input.GetAxisRaw("Vertical");
            // Depth input is scaled to 60%, and the vector is normalized only when longer than 1.
            // Right plus up gives (1, 0, 0.6), length about 1.17, which is scaled down so diagonal
            // speed matches the base speed.
            var dir = new Vector3(h, 0, v * 0.6f);
            if (dir.sqrMagnitude > 1) dir.Normalize();
            var pos = transform.position + dir * speed * Time.deltaTime;
            pos.x = Mathf.Clamp(pos.x, -Runner.ArenaHalfWidth, Runner.ArenaHalfWidth);
            // Keeps the fighter inside the arena width and a depth band of ±2.5.
            pos.z = Mathf.Clamp(pos.z, -2.5f, 2.5f);
            transform.position = pos;

            // The lookup is limited to attackRange, so facing and auto-attack react only to
            // enemies already in reach.
            var nearest = Runner.NearestEnemy(transform.position, attackRange);
            if (Mathf.Abs(h) > 0.1f) facing = Mathf.Sign(h);
            else if (nearest != null) facing = Mathf.Sign(nearest.transform.position.x - transform.position.x + 0.0001f);

            // An enemy in range triggers an attack with no key held, so melee and shots are
            // automatic; the keys add swings when nothing is in reach. The skill needs a fresh key
            // press.
            if ((Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.J) || nearest != null) && Time.time >= nextAttack)
                Attack(nearest);
            if ((Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.K)) && Time.time >= nextSkill)
                Skill();

            attackAnim = Mathf.MoveTowards(attackAnim, 0f, Time.deltaTime / 0.28f);
            puppet.Face(facing);
            puppet.Animate(dir.magnitude > 0.1f, attackAnim, speed / 6f);
        }

        void Attack(EnemyAI nearest)
        {
            nextAttack = Time.time + attackCooldown;
            attackAnim = 1f;

            // Characters with a range above 4 count as ranged.
            if (attackRange > 4f)
            {
                // Ranged: a shot toward the nearest enemy.
                var target = nearest ?? Runner.NearestEnemy(transform.position, attackRange);
                if (target == null) return;

                Projectile.Fire(Runner.transform, transform.position + Vector3.up * 1.4f, target.transform.position + Vector3.up * 1.2f, Visuals.Hex(Def.AccentColor));
                // Damage lands at once; the projectile only flies for 0.14 seconds as a visual.
                target.Health.Damage(attackDamage);
                return;
            }

            // Melee: anything ahead within range.
            foreach (var e in Runner.EnemiesSnapshot())
            {
                Vector3 to = e.transform.position - transform.position;
                to.y = 0;
                // "Ahead" also takes in enemies up to 0.6 units behind. Facing right, an enemy at
                // x offset −0.5 is hit and one at −0.7 is not.
                bool ahead = to.x * facing > -0.6f;
                if (to.magnitude <= attackRange && ahead)
                    e.Health.Damage(attackDamage);
            }
        }

        void Skill()
        {
            nextSkill = Time.time + skillCooldown;
            attackAnim = 1f;
            // Character extras run before the burst. A dash moves the burst centre 3 units
            // forward, clamped to the arena. The heal adds 15% of Max, capped at Max.
            if (Def.Id == "maelis")
            {
                var p = transform.position + new Vector3(facing * 3f, 0, 0);
                p.x = Mathf.Clamp(p.x, -Runner.ArenaHalfWidth, Runner.ArenaHalfWidth);
                transform.position = p;
            }
            if (Def.Id == "oren") Health.Current = Mathf.Min(Health.Max, Health.Current + Health.Max * 0.15f);

            Runner.Burst(transform.position, skillRadius, Visuals.Hex(Def.AccentColor));
            foreach (var e in Runner.EnemiesSnapshot())
            {
                Vector3 to = e.transform.position - transform.position;
                to.y = 0;
                // The skill ignores facing and hits every enemy within the horizontal radius.
                if (to.magnitude <= skillRadius)
                    e.Health.Damage(skillDamage);
            }
        }
    }
}
