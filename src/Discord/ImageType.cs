/*
 * Kinds of image that can be requested; only User exists here.
 */
namespace Discord
{
    public enum ImageType
    {
        User = 0,
    }
}
