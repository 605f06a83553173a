/*
 * Converts a VariableData value into an Epic Online Services lobby AttributeDataValue by copying
 * whichever of the bool, double, Int64 or string fields its Type selects.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.Lobby;
using CalteRia.Types;

namespace CalteRia.Networking
{
    public static class VariableDataHelper
    {
        public static AttributeDataValue AsAttributeDataValue(this VariableData data)
        {
            // For a Type the switch does not match, the default value is returned unchanged.
            AttributeDataValue value = default(AttributeDataValue);
            switch(data.Type)
            {
                case VariableData.VariableType.Bool:
                    value.AsBool = data.AsBool;
                    break;
                case VariableData.VariableType.Double:
                    value.AsDouble = data.AsDouble;
                    break;
                case VariableData.VariableType.Int64:
                    value.AsInt64 = data.AsInt64;
                    break;
                case VariableData.VariableType.String:
                    value.AsUtf8 = (Utf8String)data.AsString;
                    break;
            }
            return value;
        }
    }
}
