/*
 * Protobuf-net messages for a device's disk, uptime, clock, memory, CPU, voltage and network
 * figures, all carried as strings, and for a bare command string.
 */
using ProtoBuf;

namespace Common
{
    /// <summary>
    /// Every figure is carried as a string; the disk sizes are in bytes.
    /// </summary>
    [ProtoContract]
    public class DeviceSystemStatus
    {
        [ProtoMember(1)]
        public string name_space;  // name_space
        [ProtoMember(2)]
        public string frame_id;
        [ProtoMember(3)]
        public string device_disk_free;
        [ProtoMember(4)]
        public string device_disk_used;
        [ProtoMember(5)]
        public string device_disk_all;
        [ProtoMember(6)]
        public string device_uptime;
        [ProtoMember(7)]
        public string device_time;
        [ProtoMember(8)]
        public string device_memory_usage;
        [ProtoMember(9)]
        public string device_cpu_usage_1;
        [ProtoMember(10)]
        public string device_cpu_temp_1;
        [ProtoMember(11)]
        public string device_voltage;
        [ProtoMember(12)]
        public string network_rx;
        [ProtoMember(13)]
        public string network_tx;

        public DeviceSystemStatus DeepCopy()
        {
            // MemberwiseClone is shallow, but every field is an immutable string, so the copy
            // shares nothing that either object can change.
            return (DeviceSystemStatus)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Holds only the command text; unlike the other command messages, it carries no status.
    /// </summary>
    [ProtoContract]
    public class DeviceSystemCommand
    {
        [ProtoMember(1)]
        public string command;
    }
}
