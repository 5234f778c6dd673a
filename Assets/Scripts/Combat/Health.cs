/*
 * Tracks hit points for fighters and enemies, and raises Died on the hit that takes Current to
 * zero.
 */
using System;
using UnityEngine;

namespace VeilWardens.Combat
{
    public class Health : MonoBehaviour
    {
        public float Max = 100;
        public float Current = 100;
        public bool Dead => Current <= 0;
        public float Fraction => Max > 0 ? Mathf.Clamp01(Current / Max) : 0;

        public event Action<Health> Died;

        public void Init(float max)
        {
            Max = max;
            Current = max;
        }

        public void Damage(float amount)
        {
            // Once dead, later hits return early, so Died fires only once; zero or negative
            // amounts never heal.
            if (Dead || amount <= 0) return;
            Current = Mathf.Max(0, Current - amount);
            if (Dead) Died?.Invoke(this);
        }
    }
}
