/*
 * Protobuf message holding one radar reading: rates and status as strings, a three-axis position
 * as floats, and five numbered samples each for two integer waveforms. DeepCopy lets a caller keep
 * a snapshot that later writes to the original do not change.
 */
using ProtoBuf;

namespace Common
{
	[ProtoContract]
	public class DeviceRadarStatus
	{
		[ProtoMember(1)]
		public string name_space = null;  // name_space
		[ProtoMember(2)]
		public string frame_id = null;
		[ProtoMember(3)]
		public string heart_rate = null;
		[ProtoMember(4)]
		public string breath_rate = null;
		[ProtoMember(5)]
		public float pose_x = 0.0f;
		[ProtoMember(6)]
		public float pose_y = 0.0f;
		[ProtoMember(7)]
		public float pose_z = 0.0f;
		[ProtoMember(8)]
		public string human_status = null;
		[ProtoMember(9)]
		public string body_signs = null;
		[ProtoMember(10)]
		public int heart_wave_1 = 0;
		[ProtoMember(11)]
		public int heart_wave_2 = 0;
		[ProtoMember(12)]
		public int heart_wave_3 = 0;
		[ProtoMember(13)]
		public int heart_wave_4 = 0;
		[ProtoMember(14)]
		public int heart_wave_5 = 0;
		[ProtoMember(15)]
		public int breath_wave_1 = 0;
		[ProtoMember(16)]
		public int breath_wave_2 = 0;
		[ProtoMember(17)]
		public int breath_wave_3 = 0;
		[ProtoMember(18)]
		public int breath_wave_4 = 0;
		[ProtoMember(19)]
		public int breath_wave_5 = 0;
		[ProtoMember(20)]
		public string human_distance = null;

		/// <summary>
		/// MemberwiseClone is shallow, but every field here is a value type or an immutable string,
		/// so the copy shares no mutable state with the source.
		/// </summary>
		public DeviceRadarStatus DeepCopy()
		{
			return (DeviceRadarStatus)this.MemberwiseClone();
		}
	}
}
