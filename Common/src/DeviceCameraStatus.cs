/*
 * Protobuf-net message of two strings, a namespace and a frame id, carried as tags 1 and 2.
 */
using ProtoBuf;

namespace Common
{
    [ProtoContract]
    public class DeviceCameraStatus
    {
        [ProtoMember(1)]
        public string name_space;  // name_space
        [ProtoMember(2)]
        public string frame_id;
    }
}
