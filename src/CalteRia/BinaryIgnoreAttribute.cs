/*
 * Declares a memberless attribute, so applying it only marks the annotated element.
 */
using System;

namespace CalteRia
{
    public class BinaryIgnoreAttribute : Attribute
    {
    }
}
