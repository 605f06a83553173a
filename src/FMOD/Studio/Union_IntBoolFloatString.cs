using System.Runtime.InteropServices;

namespace FMOD.Studio
{
	/* User property union, which type to use is determined by the user property type. */
    [StructLayout(LayoutKind.Explicit)]
    internal struct Union_IntBoolFloatString
    {
        /// <summary>
        /// All fields overlap at offset 0. Read only the field that matches the property type,
        /// because the others reinterpret the same bytes.
        /// </summary>
        [FieldOffset(0)]
        public int intvalue;     /* [out] FMOD_STUDIO_USER_PROPERTY_TYPE_INTEGER value. */
        [FieldOffset(0)]
        public bool boolvalue;    /* [out] FMOD_STUDIO_USER_PROPERTY_TYPE_BOOLEAN value. */
        [FieldOffset(0)]
        public float floatvalue;   /* [out] FMOD_STUDIO_USER_PROPERTY_TYPE_FLOAT value. */
        [FieldOffset(0)]
        public StringWrapper stringvalue; /* [out] FMOD_STUDIO_USER_PROPERTY_TYPE_STRING value, UTF-8 encoded. */
    }
}
