/*
 * Kinds of Studio object a command operates on; NONE is zero.
 */
namespace FMOD.Studio
{
	public enum INSTANCETYPE : int
    {
        NONE,
        SYSTEM,
        EVENTDESCRIPTION,
        EVENTINSTANCE,
        PARAMETERINSTANCE,
        BUS,
        VCA,
        BANK,
        COMMANDREPLAY
    }
}
