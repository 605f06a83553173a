using System;

namespace FMOD
{
	[Flags]
	public enum TIMEUNIT : uint
	{
        MS              = 0x00000001,   /* Milliseconds. */
        /// <summary>
        /// Example: 500 ms at 48000 Hz gives 500 * 48000 / 1000 = 24000 PCM samples. In 16-bit
        /// stereo, PCMBYTES is 24000 * 2 * 2 = 96000.
        /// </summary>
        PCM             = 0x00000002,   /* PCM Samples, related to milliseconds * samplerate / 1000. */
        PCMBYTES        = 0x00000004,   /* Bytes, related to PCM samples * channels * datawidth (ie 16bit = 2 bytes). */
        RAWBYTES        = 0x00000008,   /* Raw file bytes of (compressed) sound data (does not include headers).  Only used by Sound::getLength and Channel::getPosition. */
        PCMFRACTION     = 0x00000010,   /* Fractional PCM samples, related to milliseconds * samplerate / 1000. */

        MODORDER        = 0x00000100,   /* MOD/S3M/XM/IT. Order in a sequenced module format.  Use Sound::getFormat to determine the format. */
        MODROW          = 0x00000200,   /* MOD/S3M/XM/IT. Current row in a sequenced module format.  Sound::getLength will return the number of rows in the currently playing or seeked to pattern. */
        MODPATTERN      = 0x00000400	/* MOD/S3M/XM/IT. Current pattern in a sequenced module format.  Sound::getLength will return the number of patterns in the song and Channel::getPosition will return the currently playing pattern. */
	}
}
