namespace FMOD.Studio
{
	public struct PARAMETER_DESCRIPTION
	{
        public StringWrapper name;     /* [out] Parameter name. */
        public PARAMETER_ID id;          /* [out] Parameter id unique within event. */
        public float        minimum;     /* [out] Minimum parameter value. */
        public float        maximum;     /* [out] Maximum parameter value. */
        public float        defaultvalue;/* [out] Default parameter value. */
		public PARAMETER_TYPE type;      /* [out] Parameter type. */
		/// <summary>
		/// flags is a bit set. Test bits such as READONLY with a mask, since several may be set at
		/// once.
		/// </summary>
		public PARAMETER_FLAGS flags;
		public GUID guid;                /* [out] Globally unique identifier. */
	}
}
