/*
 * Protobuf-net messages for a device's identity, network, time-sync and ROS 2 settings, and for
 * commands about them. DeviceManagerCommand carries a command string and, when a configuration is
 * sent, a DeviceManagerStatus; a DeviceManagerStatus sent back names the command it answers. Every
 * setting travels as a string, ros2_domain_id included. The member numbers are wire tags, so
 * renumbering one breaks exchange with peers that use the old numbers.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Common
{
    [ProtoContract]
    public class DeviceManagerStatus
    {
        /// <summary>
        /// The command this status answers, with "DONE" appended (STATUSDONE, SAVECONFIGDONE, ...).
        /// </summary>
        [ProtoMember(1)]
        public string command_reply;
        [ProtoMember(2)]
        public string device_type;
        [ProtoMember(3)]
        public string interface_type;
        [ProtoMember(4)]
        public string device_serial_number;
        [ProtoMember(5)]
        public string device_swu_version;
        [ProtoMember(6)]
        public string device_firmware_version;
        [ProtoMember(7)]
        public string device_dcm_version;
        [ProtoMember(8)]
        public string network_ip;
        [ProtoMember(9)]
        public string network_ip_mask;
        [ProtoMember(10)]
        public string network_ip_gateway;
        [ProtoMember(11)]
        public string network_ip_ntp_server;
        [ProtoMember(12)]
        public string time_sync_mode;
        [ProtoMember(13)]
        public string ros_name_space;
        [ProtoMember(14)]
        public string ros_frame_id;
        [ProtoMember(15)]
        public string ros2_domain_id;
        [ProtoMember(16)]
        public string dds_mode;
        [ProtoMember(17)]
        public string ros2_distro;
        /// <summary>
        /// The distros the device offers, separated by spaces.
        /// </summary>
        [ProtoMember(18)]
        public string ros2_distro_list;
        /// <summary>
        /// Created empty, so a status whose message has no log lines still yields an empty list
        /// rather than null; protobuf-net adds each repeated entry to it in wire order.
        /// </summary>
        [ProtoMember(19)]
        public List<string> device_log = new List<string>();
    }

    [ProtoContract]
    public class DeviceManagerCommand
    {
        [ProtoMember(1)]
        public string command;
        /// <summary>
        /// This is null unless the sender attaches the new configuration.
        /// </summary>
        [ProtoMember(2)]
        public DeviceManagerStatus new_status = null;
    }
}
