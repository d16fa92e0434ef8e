/*
 * Tests the Config.Helper name checks and angle conversions with table-driven cases, then tests
 * ClientStatics against a websocket-sharp Device service on a loopback port. Serve picks a free
 * port and writes it through its out parameter straight into the WebSocketDataManager port field
 * the test names. It also stores the greeting the device sends on open and points
 * ClientStatics.device_ip at loopback. ClientStatics state is static and carries over, so the two
 * tests that connect unsubscribe their handler and shut their socket before stopping the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Common;
using Config;
using ProtoBuf;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Gui.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Topic names accept a1 but not base_link, while frame ids accept both; a trailing
        /// underscore, a leading digit or an empty string fail both checks.
        /// </summary>
        [Theory]
        [InlineData("a1", true, true)]
        [InlineData("base_link", false, true)]
        [InlineData("base_", false, false)]
        [InlineData("1a", false, false)]
        [InlineData("", false, false)]
        public void NameAndFrameIdChecks(string name, bool topic, bool frame)
        {
            Assert.Equal(topic, Helper.IsValidTopicName(name));
            Assert.Equal(frame, Helper.IsValidFrameId(name));
        }

        [Theory]
        [InlineData(30, true)]
        [InlineData(31, false)]
        public void NamesAreCutAt30Characters(int length, bool ok)
        {
            Assert.Equal(ok, Helper.IsValidTopicName(new string('a', length)));
            Assert.Equal(ok, Helper.IsValidFrameId(new string('a', length)));
        }

        /// <summary>
        /// The range is tested at both edges: 0 and 230 pass, -1 and 231 fail.
        /// </summary>
        [Theory]
        [InlineData(-1, false)]
        [InlineData(0, true)]
        [InlineData(230, true)]
        [InlineData(231, false)]
        public void DomainIdBounds(int id, bool ok) => Assert.Equal(ok, Helper.IsValidDomainID(id));

        [Theory]
        [InlineData("http://localhost:5000/", "10.42.0.1")]
        [InlineData("http://127.0.0.1:5000/initdebug", "127.0.0.1")]
        public void RemoveLocalhostFromUrl(string url, string host) => Assert.Equal(host, Helper.RemoveLocalhostFromUrl(url));

        [Theory]
        [InlineData(30, 20, 10, 20, 30, 10)]
        [InlineData(-10, 0, 0, 0, 350, 0)]
        [InlineData(0, 90, 0, 90, 0, 0)]
        public void FromQ2GivesPitchYawRollInDegrees(double yaw, double pitch, double roll, double x, double y, double z)
        {
            Vector3 v = Helper.FromQ2(Helper.ToQ(yaw, pitch, roll));
            // The 0.01 tolerance absorbs floating error from the conversion to a quaternion and
            // back.
            Assert.Equal(x, v.x, 0.01);
            Assert.Equal(y, v.y, 0.01);
            Assert.Equal(z, v.z, 0.01);
        }
    }

    public class ClientStaticsTests
    {
        /// <summary>
        /// One service for every socket these tests open: it sends the stored greeting when a
        /// client opens and completes received with a decoded DeviceManagerCommand.
        /// </summary>
        public class Device : WebSocketBehavior
        {
            public static byte[] hello;
            /// <summary>
            /// Created once and never replaced, so TrySetResult keeps only the first command any
            /// test sends.
            /// </summary>
            public static TaskCompletionSource<DeviceManagerCommand> received = new();
            protected override void OnOpen() => Send(hello);
            protected override void OnMessage(MessageEventArgs e) =>
                received.TrySetResult(Serializer.Deserialize<DeviceManagerCommand>(new MemoryStream(e.RawData)));
        }

        static byte[] ToBytes<T>(T msg)
        {
            var stream = new MemoryStream();
            Serializer.Serialize(stream, msg);
            return stream.ToArray();
        }

        static WebSocketServer Serve(out string port, object hello)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port.ToString();
            l.Stop();
            // Stored before the server starts, so the first client already gets this greeting.
            Device.hello = ToBytes(hello);
            var server = new WebSocketServer("ws://127.0.0.1:" + port);
            server.AddWebSocketService<Device>("/");
            server.Start();
            // Every ClientStatics connect call uses this address.
            ClientStatics.device_ip = "127.0.0.1";
            return server;
        }

        [Fact]
        public void QuaternionToEulerGivesRollPitchYaw()
        {
            // Same angles as the (30, 20, 10) FromQ2 row, reordered: roll 10 in x, pitch 20 in y,
            // yaw 30 in z.
            Vector3 e = ClientStatics.QuaternionToEuler(Helper.ToQ(30, 20, 10));
            Assert.Equal(10, e.x, 0.01);
            Assert.Equal(20, e.y, 0.01);
            Assert.Equal(30, e.z, 0.01);
        }

        [Fact]
        public async Task SystemStatusReachesThePageEvent()
        {
            // The out argument writes the free port into the system port field before the device
            // socket connects.
            var server = Serve(out WebSocketDataManager.device_port_system_gui, new DeviceSystemStatus { device_uptime = "1 day" });
            var updated = new TaskCompletionSource<bool>();
            // Kept in a variable so the same delegate can be removed after the test.
            ClientStatics.EventHandlerDataUpdated handler = () => updated.TrySetResult(true);
            ClientStatics.OnDataUpdatedSystem += handler;
            await ClientStatics.connectWebsocketNetwork(DeviceType.SYSTEM);
            await updated.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("1 day", ClientStatics.ref_net.current_device_system_status.device_uptime);
            ClientStatics.OnDataUpdatedSystem -= handler;
            ClientStatics.shutdownWebsocketNetwork();
            server.Stop();
        }

        [Fact]
        public async Task ManagerCommandReachesTheDeviceDecodedAndItsReplyThePage()
        {
            var server = Serve(out WebSocketDataManager.device_port_manager_gui, new DeviceManagerStatus { command_reply = "STATUSDONE" });
            var updated = new TaskCompletionSource<bool>();
            ClientStatics.EventHandlerDataUpdated handler = () => updated.TrySetResult(true);
            ClientStatics.OnDataManagerUpdated += handler;
            await ClientStatics.connectWebsocketManagerNetwork();
            await ClientStatics.SendFinalManager(new DeviceManagerCommand { command = "WIZARD", new_status = new DeviceManagerStatus { device_type = "imu" } });
            var cmd = await Device.received.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("WIZARD", cmd.command);
            Assert.Equal("imu", cmd.new_status.device_type);
            await updated.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // The device greets every client with this status on open, so the page sees that
            // greeting, not an answer to WIZARD.
            Assert.Equal("STATUSDONE", ClientStatics.ref_net_manager.current_device_manager_status.command_reply);
            ClientStatics.OnDataManagerUpdated -= handler;
            ClientStatics.shutdownWebsocketManagerNetwork();
            server.Stop();
        }

        [Fact]
        public async Task SendsAndShutdownWithNoOpenSocketFailQuietly()
        {
            // ref_net is null and the manager never connected: the shutdown and both sends must
            // finish without throwing.
            ClientStatics.ref_net = null;
            ClientStatics.ref_net_manager = new WebSocketDataManager();
            ClientStatics.shutdownWebsocketNetwork();
            // SendFinalSystem goes through sendWebsocketNetwork, whose catch absorbs the error
            // from ref_net being null.
            await ClientStatics.SendFinalManager(new DeviceManagerCommand { command = "STATUS" });
            await ClientStatics.SendFinalSystem(new DeviceSystemCommand { command = "STATUS" });
        }
    }
}
