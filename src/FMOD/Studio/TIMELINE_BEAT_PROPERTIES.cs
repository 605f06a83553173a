namespace FMOD.Studio
{
    public struct TIMELINE_BEAT_PROPERTIES
    {
        public int bar;                         /* [out] Bar number, will be 0 before the end of the prelude. */
        public int beat;                        /* [out] Beat number, 1-based, will be 0 before the end of the prelude. */
        public int position;                    /* [out] Position within the current beat in tick units. */
        public float tempo;                     /* [out] Current tempo in BPM. */
        public int timesignatureupper;          /* [out] Beats per bar. */
        /// <summary>
        /// Example: upper 3 and lower 8 make 3/8, three quaver beats per bar, so beat runs from 1
        /// to 3.
        /// </summary>
        public int timesignaturelower;          /* [out] Beat unit, as a note value. E.g. 4 for quarter notes, 8 for quavers, etc. */
    }
}
