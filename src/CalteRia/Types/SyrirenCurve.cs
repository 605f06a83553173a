using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CalteRia.Types
{
    /// <summary>
    /// One key of a SyrirenCurve: a value at a position, with the tangents that shape the curve on
    /// either side of it.
    /// </summary>
    [Serializable]
    public class SyrirenCurveKey
    {
        public float Position { get; set; }
        public float Value { get; set; }
        public float TangentIn { get; set; }
        public float TangentOut { get; set; }

        public SyrirenCurveKey()
        {
        }

        public SyrirenCurveKey(float position, float value)
        {
            Position = position;
            Value = value;
        }
    }

    /// <summary>
    /// An editable curve: keys kept in order of position, evaluated as XNA's Curve does (cubic
    /// Hermite between keys, held constant before the first and after the last).
    /// </summary>
    [Serializable]
    public class SyrirenCurve
    {
        public List<SyrirenCurveKey> KeyCollection { get; set; } = new List<SyrirenCurveKey>();

        public float Evaluate(float position)
        {
            var curve = new Curve();
            foreach (SyrirenCurveKey key in KeyCollection.OrderBy(k => k.Position))
            {
                curve.Keys.Add(new CurveKey(key.Position, key.Value, key.TangentIn, key.TangentOut));
            }
            return curve.Evaluate(position);
        }
    }
}
