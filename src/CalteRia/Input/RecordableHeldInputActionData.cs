/*
 * Holds one recorded just-triggered flag, with value equality and a one-byte binary form. Write
 * and Read use the same single boolean, so a stream written by one reads back exactly in the
 * other. The == and != operators call Equals on the left operand.
 */
using System;
using System.IO;

namespace CalteRia.Input 
{
    public class RecordableHeldInputActionData : IEquatable<RecordableHeldInputActionData>
    {
        public bool RecordedIsJustTriggered { set; get; }

        public static bool operator ==(RecordableHeldInputActionData a, RecordableHeldInputActionData b) { return a.Equals(b); }

        public static bool operator !=(RecordableHeldInputActionData a, RecordableHeldInputActionData b) { return !a.Equals(b); }

        public bool Equals(RecordableHeldInputActionData other)
        {
            return !(other is null) && (RecordedIsJustTriggered == other.RecordedIsJustTriggered);
        }

        public override bool Equals(object obj)
        {
            return obj is RecordableHeldInputActionData actionData && Equals(actionData);
        }

        public override int GetHashCode()
        {
            return RecordedIsJustTriggered.GetHashCode();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(RecordedIsJustTriggered);
        }

        public void Read(BinaryReader reader)
        {
            RecordedIsJustTriggered = reader.ReadBoolean();
        }
    }
}
