/*
 * Plain data: EnemyStats holds an enemy's name, combat numbers and colors; PuppetSpec holds a
 * figure's colors, scale, weapon name, and hair and eye options.
 */
using UnityEngine;
using VeilWardens.Core;

namespace VeilWardens.Combat
{
    /// <summary>Per-enemy look + stats.</summary>
    public struct EnemyStats
    {
        public string Name;
        public float Hp, Speed, Damage, Scale;
        public Color Color, Accent;
    }

    public struct PuppetSpec
    {
        public Color Body, Accent, Hair;
        public float Scale;
        public string Weapon;
        public bool HasHair, GlowEyes;
        public Color EyeColor;
    }
}
