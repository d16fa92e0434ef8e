/*
 * Checks two message behaviours: a protobuf-net round trip of a DeviceServo2Command that carries a
 * nested DeviceServo2Status, and the text layout Log.getString builds. Serializing goes through
 * WebSocketTests.ToBytes, so both directions use the same Serializer.
 */
using System;
using System.IO;
using Common;
using ProtoBuf;
using Xunit;

namespace Common.Tests
{
    public class MessageTests
    {
        [Fact]
        public void Servo2CommandWithStatusRoundTrips()
        {
            var c = new DeviceServo2Command { command = "setMode", command_value = 2, new_status = new DeviceServo2Status { joint_position = 1.5f, ki = 0.25f } };
            var back = Serializer.Deserialize<DeviceServo2Command>(new MemoryStream(WebSocketTests.ToBytes(c)));
            Assert.Equal("setMode", back.command);
            Assert.Equal(2, back.command_value);
            Assert.Equal(1.5f, back.new_status.joint_position);
            Assert.Equal(0.25f, back.new_status.ki);
        }

        [Fact]
        public void LogGetStringLayout()
        {
            var log = new Log { time = new DateTime(2026, 1, 2, 3, 4, 5), type = LogType.WARN, section = "imu", info = "low" };
            // The expected text starts from log.time.ToString() rather than a fixed date string,
            // so it follows the current culture's date format.
            Assert.Equal(log.time.ToString() + " : [imu] [WARN] low", log.getString());
        }
    }
}
