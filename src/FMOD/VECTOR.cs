/*
 * Three-float x, y, z vector used by FMOD calls.
 */
namespace FMOD
{
	public struct VECTOR
	{
		public float x;
		public float y;
		public float z;
	}
}
