/*
 * Each value is a distinct power of two (2, 4, 64, 128, 256), so flags can be OR-ed together.
 */
namespace Discord
{
    public enum UserFlag
    {
        Partner = 2,
        HypeSquadEvents = 4,
        HypeSquadHouse1 = 64,
        HypeSquadHouse2 = 128,
        HypeSquadHouse3 = 256,
    }
}
