/*
 * Holds a numeric stat whose current value is recomputed from a fixed base and a list of modifiers
 * each time the list changes. CharacterStatModifier instances are immutable value-and-type pairs.
 * CharacterStat keeps references to them, so the same instance passed to AddModifier is the one to
 * pass to RemoveModifier later.
 */
using System.Collections.Generic;

namespace CalteRia.Data
{
    public class CharacterStat
    {
        private float _base;
        public float Current { get; private set; }
        private List<CharacterStatModifier> _modifiers = new List<CharacterStatModifier>();

        public CharacterStat(float initialValue)
        {
            _base = initialValue;
            Update();
        }
        public void AddModifier(CharacterStatModifier mod)
        {
            if (mod != null)
            {
                _modifiers.Add(mod);
                Update();
            }
        }
        public void RemoveModifier(CharacterStatModifier mod)
        {
            if (mod != null)
            {
                // List.Remove drops only the first matching entry, compared by reference because
                // the modifier class does not override Equals; an instance added twice must be
                // removed twice.
                _modifiers.Remove(mod);
                Update();
            }
        }
        /// <summary>
        /// Clears every modifier but keeps the base, so Current returns to the constructor's value.
        /// </summary>
        public void Reset()
        {
            _modifiers.Clear();
            Update();
        }
        /// <summary>
        /// Recomputes Current as (base + Add values − Subtract values) × (1 + sum of Multiply
        /// values), so multipliers stack additively instead of compounding. For example, base 10
        /// with Add 5, Subtract 2, Multiply 0.5 and Multiply 0.25 gives 13 × 1.75 = 22.75, and a
        /// lone Multiply of −1 gives 0.
        /// </summary>
        private void Update()
        {
            Current = _base;

            //add and subtract modifiers on top of base
            foreach(CharacterStatModifier mod in _modifiers)
            {
                if(mod != null)
                {
                    switch (mod.Type)
                    {
                        case CharacterStatModifier.ModifierType.Add:
                            Current += mod.Value;
                            break;
                        case CharacterStatModifier.ModifierType.Subtract:
                            Current -= mod.Value;
                            break;
                    }
                }
            }
            float mult = 1;

            //multiply other modifiers since multiplications can't be mixed with addition and subtraction modifiers
            foreach (CharacterStatModifier mod in _modifiers)
            {
                if (mod != null)
                {
                    if(mod.Type == CharacterStatModifier.ModifierType.Multiply)
                    {
                        mult += mod.Value;
                    }
                }
            }
            Current *= mult;
            
        }

        
    }

    public class CharacterStatModifier
    {
        public enum ModifierType
        {
            Add,
            Subtract,
            Multiply
            
        }

        /// <summary>
        /// Both properties are set only in the constructor, so a modifier cannot change after it is
        /// added; to alter a stat, remove the modifier and add a new one.
        /// </summary>
        public float Value { get; private set; }
        public ModifierType Type { get; private set; }
        public CharacterStatModifier(float val, ModifierType type)
        {
            Value = val;
            Type = type;
        }
    }
}
