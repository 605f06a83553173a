/*
 * Parameter identifier stored as two 32-bit unsigned words.
 */
namespace FMOD.Studio
{
	public struct PARAMETER_ID
	{
		public uint data1;
		public uint data2;
	}
}
