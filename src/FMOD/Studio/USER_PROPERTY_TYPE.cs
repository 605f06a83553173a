using System;
namespace FMOD.Studio
{
    /// <summary>
    /// INTEGER is 0. This value selects which union field to read.
    /// </summary>
    public enum USER_PROPERTY_TYPE : int
    {
        INTEGER, /* 32 bit integer. */
        BOOLEAN, /* Boolean. */
        FLOAT,   /* 32 bit floating point. */
        STRING,  /* String. */
    }
}
