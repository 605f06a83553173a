/*
 * Wraps a held input action so that its just-triggered result can come from a snapshot instead of
 * live input. Record samples live input into RecordedData, and Playback copies in external data.
 * IsRecorded chooses which of the two results IsJustTriggered returns.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia.Attributes;
using CalteRia.Utilities;

namespace CalteRia.Input
{
    [SyrirenSerializable]
    public class RecordableHeldInputAction : HeldInputAction
    {
        [Browsable(false)]
        [XmlIgnore]
        public RecordableHeldInputActionData RecordedData { set; get; } = new RecordableHeldInputActionData();
        public RecordableHeldInputAction() : base() { }
        [Browsable(false)]
        [XmlIgnore]
        public bool IsRecorded { protected get; set; } = false;

        public override bool IsJustTriggered(SyrirenInputType controllerType)
        {
            if (IsRecorded)
                return RecordedData.RecordedIsJustTriggered;
            return base.IsJustTriggered(controllerType);
        }

        public void Record(SyrirenInputType controllerType)
        {
            // Calls base directly so the sample is live input even while IsRecorded is on.
            RecordedData.RecordedIsJustTriggered = base.IsJustTriggered(controllerType);
        }

        public void Playback(RecordableHeldInputActionData data)
        {
            RecordedData.RecordedIsJustTriggered = data.RecordedIsJustTriggered;
        }
    }
}
