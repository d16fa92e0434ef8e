/*
 * Protobuf-net messages for a sensor state and for a command that may carry one: DeviceImuStatus
 * nests an orientation quaternion, angular-velocity and linear-acceleration vectors, a nine-entry
 * covariance array and integer calibration fields, and DeviceImuCommand pairs a command string
 * with an optional status. The member numbers are the wire tags, so renumbering one breaks
 * exchange with any peer or stored data that uses the old numbers. Field initializers create the
 * nested objects, so a message that omits a sub-message still leaves them non-null after
 * deserializing.
 */
using ProtoBuf;

namespace Common
{
    [ProtoContract]
    public class DeviceImuQuaternion
    {
        [ProtoMember(1)]
        public double x;
        [ProtoMember(2)]
        public double y;
        [ProtoMember(3)]
        public double z;
        [ProtoMember(4)]
        public double w;
    }

    [ProtoContract]
    public class DeviceImuVector3
    {
        [ProtoMember(1)]
        public double x;
        [ProtoMember(2)]
        public double y;
        [ProtoMember(3)]
        public double z;
    }

    [ProtoContract]
    public class DeviceImuStatus
    {
        [ProtoMember(1)]
        public string name_space;  // name_space
        [ProtoMember(2)]
        public string frame_id;
        [ProtoMember(3)]
        public DeviceImuQuaternion orientation = new DeviceImuQuaternion();
        /// <summary>
        /// The pages plot entries 0 to 2 as the magnetometer, so the array holds at least three.
        /// </summary>
        [ProtoMember(4, OverwriteList = true)]
        public double[] orientation_covariance = new double[9];
        [ProtoMember(5)]
        public DeviceImuVector3 angular_velocity = new DeviceImuVector3();
        [ProtoMember(6)]
        public DeviceImuVector3 linear_acceleration = new DeviceImuVector3();
        [ProtoMember(7)]
        public string operation_mode;
        [ProtoMember(8)]
        public string interface_type;
        /// <summary>
        /// Calibration levels run from 0 (none) to 3 (full).
        /// </summary>
        [ProtoMember(9)]
        public int calib_sys;
        [ProtoMember(10)]
        public int calib_gyro;
        [ProtoMember(11)]
        public int calib_acc;
        [ProtoMember(12)]
        public int calib_mag;
        [ProtoMember(13)]
        public int mag_is_active;

        /// <summary>
        /// Round-trips the object through protobuf-net, so only tagged fields are copied, and the
        /// nested objects and the array in the copy are new instances. OverwriteList on the
        /// covariance matters here: without it the clone would keep its nine preallocated zeros and
        /// append the nine copied values, giving 18 entries.
        /// </summary>
        public DeviceImuStatus DeepCopy()
        {
            return Serializer.DeepClone(this);
        }
    }

    [ProtoContract]
    public class DeviceImuCommand
    {
        [ProtoMember(1)]
        public string command;
        /// <summary>
        /// This is null unless the sender attaches a status.
        /// </summary>
        [ProtoMember(2)]
        public DeviceImuStatus new_status = null;
    }
}
