/*
 * Tells peers to switch stage: Write expects an object array of StageData, force flag and reload
 * flag and sends the stage name with both flags, and Read looks the name back up in StageList
 * before calling SwitchToStage.
 */
using System.IO;
using CalteRia.Stages;

namespace CalteRia.Networking
{
    public class PacketSwitchToStage : PacketBase
    {
        public override void Write(BinaryWriter packetWriter, object data)
        {
            base.Write(packetWriter, data);

            var packetData = (object[])data;
            var stageData = (StageData)packetData[0];
            var force = (bool)packetData[1];
            var reload = (bool)packetData[2];
            packetWriter.Write(stageData.Name);
            packetWriter.Write(force);
            packetWriter.Write(reload);
        }
        public override bool Read(BinaryReader packetReader)
        {
            var stageList = StageList.Singleton;
            var stageName = packetReader.ReadString();
            var force = packetReader.ReadBoolean();
            var reload = packetReader.ReadBoolean();
            // Only the name crosses the network, so the receiver's StageList must hold a stage by
            // that name.
            var stageData = stageList.GetStageDataByName(stageName);
            stageList.SwitchToStage(stageData, force, reload);
            return true;
        }
    }
}
