using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Helper;
using CalteRia.Attributes;

namespace CalteRia.Data
{
    /// <summary>
    /// Container class for an 'a' property and a 'b' property.
    /// </summary>
    [Serializable]
    [SyrirenSerializable]
    public class StringPair
    {
        /// <summary>
        /// The first string.
        /// </summary>
        public string StringA { get; set; } = "";
        /// <summary>
        /// The second string.
        /// </summary>
        public string StringB { get; set; } = "";
        ///<inheritdoc cref="StringPair"/>
        public StringPair() { }
        ///<inheritdoc cref="StringPair"/>
        /// <param name="stringA"><inheritdoc cref="StringA"/></param>
        /// <param name="stringB"><inheritdoc cref="StringB"/></param>
        public StringPair(string stringA, string stringB)
        {
            StringA = stringA;
            StringB = stringB;
        }
        ///<inheritdoc cref="StringPair"/>
        ///<param name="other">The string pair to copy from.</param>
        public StringPair(StringPair other)
        {
            StringA = other.StringA;
            StringB = other.StringB;
        }
        /// <summary>
        /// Gets the hash-code of this string pair.
        /// </summary>
        public override int GetHashCode()
        {
            // The sum is order-blind, so ("a", "b") and ("b", "a") hash alike; Equals still tells
            // them apart. In an unchecked context the sum wraps on overflow.
            return SyrirenMath.GetDeterministicHashCode(StringA) + SyrirenMath.GetDeterministicHashCode(StringB);
        }
        /// <summary>
        /// Gets whether this string pair is equal to another given object.
        /// </summary>
        /// <param name="obj">The object in question to check if it's equal.</param>
        /// <returns>Whether the object is equal.</returns>
        public override bool Equals(object obj)
        {
            // Defers to ==, so Equals and the operator always agree. An object of another type is
            // never equal.
            if (!(obj is StringPair)) { return false; }
            return this == obj as StringPair;
        }
        /// <summary>
        /// Gets if two string pairs are equal.
        /// </summary>
        /// <param name="left">The left string pair.</param>
        /// <param name="right">The right string pair.</param>
        /// <returns>Whether the strings are identical.</returns>
        public static bool operator ==(StringPair left, StringPair right)
        {
            // Uses "is null" because == here would call this operator again and recurse.
            if (left is null && right is null) { return true; }
            if ((left is null && !(right is null)) ||
                (!(left is null) && right is null)) { return false; }
            // String == is ordinal, so case matters and null differs from an empty string.
            return left.StringA == right.StringA && left.StringB == right.StringB;
        }
        /// <summary>
        /// Gets if two string pairs are not equal.
        /// <inheritdoc cref="StringPair.op_Equality(StringPair, StringPair)"/>
        /// </summary>
        /// <returns>Whether the strings are different.</returns>
        public static bool operator !=(StringPair left, StringPair right)
        {
            return !(left == right);
        }
        /// <summary>
        /// Returns whether both strings of the pair are non-empty.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public bool IsValid
        {
            get
            {
                // Both strings must be non-empty; a pair with one side set is not valid.
                return !String.IsNullOrEmpty(StringA) && !String.IsNullOrEmpty(StringB);
            }
        }
        /// <summary>
        /// Returns a string representing the object.
        /// </summary>
        /// <returns>A string with the value of <see cref="StringA"/> followed by " | ", followed by <see cref="StringB"/>.</returns>
        public override string ToString()
        {
            return StringA + " | " + StringB;
        }
    }
}
