/*
 * Thin static wrapper that returns a new random Guid from System.Guid.
 */
using System;

namespace CalteRia
{
    public class GuidHelper
    {
        public static Guid NewGuid()
        {
            return System.Guid.NewGuid();
        }
    }
}
