/*
 * Protobuf messages for a joint's state and for commands to it, with the same fields as
 * DeviceServo2Status plus an integer fault code at tag 32. Because tags 1 to 31 match, a
 * DeviceServo2Status payload parses into this type with fault_code left at 0, and parsing this
 * type as the other skips tag 32. The command wraps an optional status and an integer.
 */
using ProtoBuf;

namespace Common
{
	[ProtoContract]
	public class DeviceServoStatus
	{
        [ProtoMember(1)]
        public string name_space;  // name_space
        [ProtoMember(2)]
        public string frame_id;
        [ProtoMember(3)]
        public float joint_position;
        [ProtoMember(4)]
        public float joint_velocity;
        [ProtoMember(5)]
        public float joint_effort;

        [ProtoMember(6)]
        public float joint_adc_0;
        [ProtoMember(7)]
        public float joint_adc_1;
        [ProtoMember(8)]
        public float joint_adc_2;
        [ProtoMember(9)]
        public float joint_adc_3;
        [ProtoMember(10)]
        public float joint_adc_4;
        [ProtoMember(11)]
        public float joint_adc_5;
        [ProtoMember(12)]
        public float joint_adc_6;
        [ProtoMember(13)]
        public float joint_adc_7;
        [ProtoMember(14)]
        public float joint_adc_8;
        [ProtoMember(15)]
        public float joint_adc_9;
        [ProtoMember(16)]
        public float joint_adc_10;
        [ProtoMember(17)]
        public float joint_adc_11;
        [ProtoMember(18)]
        public float joint_adc_12;
        [ProtoMember(19)]
        public float joint_adc_13;
        [ProtoMember(20)]
        public float joint_adc_14;
        [ProtoMember(21)]
        public float joint_adc_15;
        [ProtoMember(22)]
        public float joint_adc_16;
        [ProtoMember(23)]
        public float joint_adc_17;
        [ProtoMember(24)]
        public float joint_adc_18;
        [ProtoMember(25)]
        public float joint_adc_19;

        [ProtoMember(26)]
        public int mode;
        [ProtoMember(27)]
        public int torque_enable;
        [ProtoMember(28)]
        public int pd_mode;
        [ProtoMember(29)]
        public float kp;
        [ProtoMember(30)]
        public float kd;
        [ProtoMember(31)]
        public float ki;
        /// <summary>
        /// Only member beyond the shared 31-tag layout; a sender that never sets it leaves
        /// receivers reading 0.
        /// </summary>
        [ProtoMember(32)]
        public int fault_code;

        /// <summary>
        /// Shallow MemberwiseClone is enough here: all fields are value types or immutable strings,
        /// so nothing is shared between the copy and the source.
        /// </summary>
        public DeviceServoStatus DeepCopy()
		{
			return (DeviceServoStatus)this.MemberwiseClone();
		}
	}

    [ProtoContract]
    public class DeviceServoCommand
    {
        [ProtoMember(1)]
        public string command;
        /// <summary>
        /// Null by default; receivers must check it before reading any joint values.
        /// </summary>
        [ProtoMember(2)]
        public DeviceServoStatus new_status = null;
        [ProtoMember(3)]
        public int command_value = 0;
    }
}
