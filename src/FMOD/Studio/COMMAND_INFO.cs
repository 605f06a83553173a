namespace FMOD.Studio
{
	/// <summary>
	/// Out-only record for one command of a capture or replay. Field order is the native layout.
	/// </summary>
	public struct COMMAND_INFO
    {
        public StringWrapper commandname;        /* [out] Null-terminated string containing the name of the command */
        public int           parentcommandindex; /* [out] The parent command index is used to jump between related commands, for example from a play event to the corresponding start command */
        public int           framenumber;        /* [out] Number of complete updates that have been performed */
        public float         frametime;          /* [out] Total mixer time in seconds */
        public INSTANCETYPE  instancetype;       /* [out] The type of Studio object the command is operating on */
        public INSTANCETYPE  outputtype;         /* [out] The type of Studio object created by the command if any */
        /// <summary>
        /// Raw uint handles. Read them alongside instancetype and outputtype above.
        /// </summary>
        public uint          instancehandle;     /* [out] */
        public uint          outputhandle;       /* [out] */
    }
}
