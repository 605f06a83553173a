/*
 * Carries one frame of recorded action state: two trigger flags and two values, filtered by Type.
 * Write and Read emit and consume only the fields Type selects, in the same order, and Type itself
 * is not written. A reader therefore must be built with the writer's Type, or the stream shifts.
 * Example: TriggersOnly writes two booleans, ValuesOnly two floats, All all four. Equality
 * compares all five fields, including ones Type excludes from serialisation.
 */
using System;
using System.IO;

namespace CalteRia.Input
{
    public class RecordableInputActionData : IEquatable<RecordableInputActionData>
    {
        public bool RecordedIsTriggered { set; get; }
        public bool RecordedIsJustTriggered { set; get; }

        public float RecordedValue { set; get; }
        public float RecordedValueJustPressed { set; get; }
        public RecordType Type { set; get; } = RecordType.All;

        public RecordableInputActionData(RecordType type = RecordType.All)
        {
            Type = type;
        }

        public static bool operator ==(RecordableInputActionData a, RecordableInputActionData b) { return a.Equals(b); }

        public static bool operator !=(RecordableInputActionData a, RecordableInputActionData b) { return !a.Equals(b); }

        public bool Equals(RecordableInputActionData other)
        {
            if (ReferenceEquals(other, null)) return false;
            return (RecordedIsTriggered == other.RecordedIsTriggered &&
            RecordedIsJustTriggered == other.RecordedIsJustTriggered &&
            RecordedValue == other.RecordedValue &&
            RecordedValueJustPressed == other.RecordedValueJustPressed &&
            Type == other.Type);
        }

        public override bool Equals(object obj)
        {
            return obj is RecordableInputActionData actionData && Equals(actionData);
        }

        public override int GetHashCode()
        {
            // The hash sums the field hashes; equal objects produce equal sums, which is all that
            // Equals requires.
            return RecordedIsTriggered.GetHashCode() + RecordedIsJustTriggered.GetHashCode() + RecordedValue.GetHashCode() + RecordedValueJustPressed.GetHashCode() + Type.GetHashCode();
        }

        public void Write(BinaryWriter writer)
        {
            if (Type == RecordType.All ||
                Type == RecordType.TriggersOnly)
            {
                writer.Write(RecordedIsTriggered);
                writer.Write(RecordedIsJustTriggered);
            }
            if (Type == RecordType.All ||
                Type == RecordType.ValuesOnly)
            {
                writer.Write(RecordedValue);
                writer.Write(RecordedValueJustPressed);
            }
        }

        public void Read(BinaryReader reader)
        {
            if (Type == RecordType.All ||
                Type == RecordType.TriggersOnly)
            {
                RecordedIsTriggered = reader.ReadBoolean();
                RecordedIsJustTriggered = reader.ReadBoolean();
            }
            if (Type == RecordType.All ||
                Type == RecordType.ValuesOnly)
            {
                RecordedValue = reader.ReadSingle();
                RecordedValueJustPressed = reader.ReadSingle();
            }
        }
    }
}
