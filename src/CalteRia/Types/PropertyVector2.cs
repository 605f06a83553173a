using System;

namespace CalteRia.Types
{
    /// <summary>
    /// A Vector2 as a class with settable properties, so that property editors and the XML
    /// serializer can edit it in place inside lists.
    /// </summary>
    [Serializable]
    public class PropertyVector2
    {
        public float X { get; set; }
        public float Y { get; set; }

        public PropertyVector2()
        {
        }

        public PropertyVector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return X + ", " + Y;
        }
    }
}
