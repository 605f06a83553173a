/*
 * Converts a VariableData into an Epic lobby AttributeDataValue by copying whichever of its Bool,
 * Double, Int64 or String values matches its Type.
 */
using CalteRia.Data;
using System;

namespace CalteRia.System.Networking {
    public static class VariableDataHelper {
        public static Epic.OnlineServices.Lobby.AttributeDataValue AsAttributeDataValue(this VariableData data) {
            Epic.OnlineServices.Lobby.AttributeDataValue value = new Epic.OnlineServices.Lobby.AttributeDataValue();

            switch(data.Type) {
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
                    value.AsUtf8 = data.AsString;
                    break;
            }

            return value;
        }
    }
}
