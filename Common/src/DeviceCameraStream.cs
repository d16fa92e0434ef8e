/*
 * Protobuf message that pairs a sequence number with a byte payload and an integer size.
 */
using ProtoBuf;

namespace Common
{
	[ProtoContract]
    public class DeviceCameraStream
    {
		[ProtoMember(1)]
        public int seq = 0;
		[ProtoMember(2)]
		public byte[] data;
		[ProtoMember(3)]
		public int size = 0;
    }
}
