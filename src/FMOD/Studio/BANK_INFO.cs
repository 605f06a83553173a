using System;

namespace FMOD.Studio
{
	public struct BANK_INFO
	{
		public int     size;              /* [in]  Size of this structure. */
        public IntPtr  userdata;          /* [in]  User data to be passed to loadbankcallback / unloadcallback */
        public int     userdatalength;    /* [in]  User data length to be passed to loadbanncallback / unloadcallback */
        /// <summary>
        /// These delegates are marshaled as function pointers. Keep them referenced while native
        /// code may call them, or the garbage collector can reclaim them.
        /// </summary>
        public FILE_OPEN_CALLBACK opencallback;     /* [in]  File open callback (callbackdatatype == LOADINFO_CALLBACKDATATYPE_FILENAME) */
        public FILE_CLOSE_CALLBACK closecallback;     /* [in]  File close callback (callbackdatatype == LOADINFO_CALLBACKDATATYPE_FILENAME) */
        public FILE_READ_CALLBACK readcallback;      /* [in]  File read callback (callbackdatatype == LOADINFO_CALLBACKDATATYPE_FILENAME) */
        public FILE_SEEK_CALLBACK seekcallback;      /* [in]  File seek callback (callbackdatatype == LOADINFO_CALLBACKDATATYPE_FILENAME) */
	}
}
