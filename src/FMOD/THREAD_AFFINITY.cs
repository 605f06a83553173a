/*
 * Thread affinity as 64-bit flags: group values set bit 62, 0x4000000000000000, with a group
 * number in the low bits, and named threads alias a group. Core values are plain low bits, one per
 * core from 0 to 15, and CORE_ALL is zero.
 */
using System;

namespace FMOD
{
	[Flags]
	public enum THREAD_AFFINITY : long
	{
		GROUP_DEFAULT = 0x4000000000000000,
		GROUP_A = 0x4000000000000001,
		GROUP_B = 0x4000000000000002,
		GROUP_C = 0x4000000000000003,

		/// <summary>
		/// Only MIXER maps to group A and only STUDIO_UPDATE to group B; every other named thread
		/// uses group C.
		/// </summary>
		MIXER = GROUP_A,
		FEEDER = GROUP_C,
		STREAM = GROUP_C,
		FILE = GROUP_C,
		NONBLOCKING = GROUP_C,
		RECORD = GROUP_C,
		GEOMETRY = GROUP_C,
		PROFILER = GROUP_C,
		STUDIO_UPDATE = GROUP_B,
		STUDIO_LOAD_BANK = GROUP_C,
		STUDIO_LOAD_SAMPLE = GROUP_C,
		CONVOLUTION1 = GROUP_C,
		CONVOLUTION2 = GROUP_C,

		CORE_ALL = 0,
		CORE_0 = 0x00000001,
		CORE_1 = 0x00000002,
		CORE_2 = 0x00000004,
		CORE_3 = 0x00000008,
		CORE_4 = 0x00000010,
		CORE_5 = 0x00000020,
		CORE_6 = 0x00000040,
		CORE_7 = 0x00000080,
		CORE_8 = 0x00000100,
		CORE_9 = 0x00000200,
		CORE_10 = 0x00000400,
		CORE_11 = 0x00000800,
		CORE_12 = 0x00001000,
		CORE_13 = 0x00002000,
		CORE_14 = 0x00004000,
		CORE_15 = 0x00008000,
	}
}
