/*
 * Protobuf message holding one reading of position and fix data, with each value kept as a string
 * except the integer rate. Only the protobuf tag numbers fix the wire layout, so fields can be
 * reordered in code but their numbers must not change.
 */
using ProtoBuf;

namespace Common
{
    [ProtoContract]
    public class DeviceGNXStatus
    {
        [ProtoMember(1)]
        public string name_space = null;  // name_space
        [ProtoMember(2)]
        public string frame_id = null;
        [ProtoMember(3)]
        public int gnx_hz = 0;
        [ProtoMember(4)]
        public string latitude = null;
        [ProtoMember(5)]
        public string longitude = null;
        [ProtoMember(6)]
        public string time = null;
        /// <summary>
        /// Starts as "-1" instead of null, so unlike every other string here it has a value before
        /// anything is assigned.
        /// </summary>
        [ProtoMember(7)]
        public string status = "-1";
        [ProtoMember(8)]
        public string sats = null;
        [ProtoMember(9)]
        public string quality = null;
        [ProtoMember(10)]
        public string ortho_height = null;
        [ProtoMember(11)]
        public string geoid_height = null;
        [ProtoMember(12)]
        public string speed = null;
        [ProtoMember(13)]
        public string angle = null;
        [ProtoMember(14)]
        public string altitude = null;
    }
}
