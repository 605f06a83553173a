/*
 * A class with nothing but an empty public constructor.
 */
namespace Syriren
{
    public class EnumTypeConverter
    {
        public EnumTypeConverter()
        {
        }
    }
}
