/*
 * Marker attribute that takes no arguments and stores no data.
 */
using System;

namespace CalteRia.Attributes
{
    public class DirectInstanceAttribute : Attribute
    {
        public DirectInstanceAttribute()
        {
        }
    }
}
