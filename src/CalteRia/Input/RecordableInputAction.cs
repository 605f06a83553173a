/*
 * Lets an input action answer from recorded state instead of live input, for triggers, values or
 * both according to RecordType. Record fills a caller-supplied data object from live input, and
 * Playback copies such an object into RecordedData. UseRecordedData makes IsTriggered,
 * IsJustTriggered and GetValue return the stored fields. Recorder and action must share the same
 * RecordType, which the asserts enforce; RecordedData defaults to TriggersOnly.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Attributes;
using CalteRia.Utilities;

namespace CalteRia.Input
{
    [SyrirenSerializable]
    public class RecordableInputAction : InputAction
    {
        [Browsable(false)]
        [XmlIgnore]
        public RecordableInputActionData RecordedData { set; get; } = new RecordableInputActionData(RecordType.TriggersOnly);
        public RecordableInputAction() : base() { }
        [Browsable(false)]
        [XmlIgnore]
        public bool UseRecordedData { protected get; set; } = false;

        protected override bool IsTriggered(SyrirenInputType controllerType, InputData.ComboGroup comboGroupIndex)
        {
            if (UseRecordedData)
                return RecordedData.RecordedIsTriggered;
            return base.IsTriggered(controllerType, comboGroupIndex);
        }

        public override bool IsJustTriggered(SyrirenInputType controllerType)
        {
            if (UseRecordedData)
                return RecordedData.RecordedIsJustTriggered;
            return base.IsJustTriggered(controllerType);
        }

        public override float GetValue(SyrirenInputType controllerType, bool justPressed, bool smooth = false)
        {
            if (UseRecordedData)
            {
                return justPressed ? RecordedData.RecordedValueJustPressed : RecordedData.RecordedValue;
            }
            return base.GetValue(controllerType, justPressed, smooth);
        }

        // This is one of the only places we interface with player input data. It should remain this way.
        public void Record(SyrirenInputType controllerType, RecordableInputActionData data)
        {
            // Writes into the caller's data, not into RecordedData, so recording does not change
            // what this action reports.
            Assert.Throw(RecordedData.Type == data.Type, $"RecordableInputAction.Record is trying to record data of a different Type than its own.");

            if (RecordedData.Type == RecordType.All || RecordedData.Type == RecordType.TriggersOnly)
            {
                data.RecordedIsTriggered = IsTriggered(controllerType);
                // The base calls bypass the recorded path, so the just-triggered flag and both
                // values always come from live input.
                data.RecordedIsJustTriggered = base.IsJustTriggered(controllerType);
            }
            if (RecordedData.Type == RecordType.All || RecordedData.Type == RecordType.ValuesOnly)
            {
                data.RecordedValue = base.GetValue(controllerType, false);
                data.RecordedValueJustPressed = base.GetValue(controllerType, true);
            }
        }

        /// <summary>
        /// Only the fields selected by Type are copied. The others keep whatever RecordedData
        /// already held.
        /// </summary>
        public void Playback(RecordableInputActionData data)
        {
            Assert.Throw(RecordedData.Type == data.Type, $"RecordableInputAction.Playback is trying to playback data of a different Type than its own.");

            if (RecordedData.Type == RecordType.All || RecordedData.Type == RecordType.TriggersOnly)
            {
                RecordedData.RecordedIsTriggered = data.RecordedIsTriggered;
                RecordedData.RecordedIsJustTriggered = data.RecordedIsJustTriggered;
            }
            if (RecordedData.Type == RecordType.All || RecordedData.Type == RecordType.ValuesOnly)
            {
                RecordedData.RecordedValue = data.RecordedValue;
                RecordedData.RecordedValueJustPressed = data.RecordedValueJustPressed;
            }
        }
    }
}
