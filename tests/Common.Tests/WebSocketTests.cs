/*
 * Holds shared helpers and end-to-end tests of WebSocketDataManager over real loopback sockets.
 * FreePort gets an unused port from the OS, and ToBytes serializes any message with protobuf-net;
 * the other test files reuse both. Each test writes its port into a static port field of
 * WebSocketDataManager before connecting, and the assembly turns off parallel test runs. Servers
 * come from WebSocketManagerServer, websocket-sharp or HttpListener, and tests wait on
 * TaskCompletionSource objects with five-second limits for traffic in both directions.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Common;
using ProtoBuf;
using WebSocketSharp.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Tests
{
    public class WebSocketTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS choose; the listener is stopped before returning, so the
        /// port is free but not reserved.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static byte[] ToBytes<T>(T msg)
        {
            // Serializes into memory and returns the bytes, the form every socket in these tests
            // sends and receives.
            var stream = new MemoryStream();
            Serializer.Serialize(stream, msg);
            return stream.ToArray();
        }

        [Fact]
        public async Task ManagerCommandReachesServerAndItsReplyReachesTheGui()
        {
            int port = FreePort();
            // The manager side connects to this static port, so it must be set before
            // ConnectManager.
            WebSocketDataManager.device_port_manager_gui = port.ToString();
            var server = new WebSocketManagerServer(port);
            var received = new TaskCompletionSource<DeviceManagerCommand>();
            // The handler gets the session as target; replying through it sends the status back on
            // the same connection, with a 5000-character log line to make the reply large.
            WebSocketManagerServer.EventHandler handler = (target, cmd) =>
            {
                received.TrySetResult(cmd);
                target.send(new DeviceManagerStatus { command_reply = cmd.command + "DONE", device_log = { "imu,[info] ok", new string('x', 5000) } });
            };
            // OnMessageReceived is static, so the finally removes the handler to keep it from
            // firing in later tests.
            WebSocketManagerServer.OnMessageReceived += handler;
            try
            {
                var gui = new WebSocketDataManager();
                var updated = new TaskCompletionSource<bool>();
                // Subscribed before connecting so the reply to the command cannot arrive while
                // nobody is listening.
                gui.OnDataUpdatedManager += () => updated.TrySetResult(true);
                await gui.ConnectManager("127.0.0.1");
                await gui.sendManager(ToBytes(new DeviceManagerCommand { command = "SAVECONFIG", new_status = new DeviceManagerStatus { ros_frame_id = "base" } }));

                var cmd = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
                Assert.Equal("SAVECONFIG", cmd.command);
                Assert.Equal("base", cmd.new_status.ros_frame_id);
                await updated.Task.WaitAsync(TimeSpan.FromSeconds(5));
                Assert.Equal("SAVECONFIGDONE", gui.current_device_manager_status.command_reply);
                Assert.Equal(new[] { "imu,[info] ok", new string('x', 5000) }, gui.current_device_manager_status.device_log);  // sent in several frames
                gui.DisconnectManager();
            }
            finally
            {
                WebSocketManagerServer.OnMessageReceived -= handler;
            }
        }

        /// <summary>
        /// Stands in for the IMU device: it pushes one status as soon as a client opens, then sends
        /// back each command's new_status as the next status.
        /// </summary>
        public class ImuService : WebSocketBehavior
        {
            /// <summary>
            /// Static because websocket-sharp creates a service instance for each session; the test
            /// assigns a fresh source before the client connects.
            /// </summary>
            public static TaskCompletionSource<DeviceImuCommand> command;
            protected override void OnOpen()
            {
                var status = new DeviceImuStatus { operation_mode = "NDOF", calib_mag = 3 };
                // orientation and orientation_covariance are written without being created here,
                // so a new DeviceImuStatus must already hold them.
                status.orientation.w = 1;
                status.orientation_covariance[2] = 0.5;
                Send(ToBytes(status));
            }
            protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
            {
                var cmd = Serializer.Deserialize<DeviceImuCommand>(new MemoryStream(e.RawData));
                command.TrySetResult(cmd);
                // Sending back new_status makes the requested mode, "IMU" in the test, become the
                // device's current status.
                Send(ToBytes(cmd.new_status));
            }
        }

        [Fact]
        public async Task DeviceStreamRaisesItsEventWithTheStatusAndSendReachesTheDevice()
        {
            int port = FreePort();
            WebSocketDataManager.device_port_imu_gui = port.ToString();
            var server = new WebSocketServer("ws://127.0.0.1:" + port);
            server.AddWebSocketService<ImuService>("/");
            server.Start();
            // Set before the client connects, since OnMessage can only run once a session exists.
            ImuService.command = new TaskCompletionSource<DeviceImuCommand>();
            try
            {
                var gui = new WebSocketDataManager(DeviceType.IMU);
                await gui.Connect("127.0.0.1", DeviceType.IMU);
                // The first status arrives while nothing is subscribed; the stream goes on.
                Assert.True(SpinWait.SpinUntil(() => gui.current_device_imu_status != null, 5000));
                Assert.Equal("NDOF", gui.current_device_imu_status.operation_mode);
                Assert.Equal(3, gui.current_device_imu_status.calib_mag);
                Assert.Equal(1, gui.current_device_imu_status.orientation.w);
                Assert.Equal(0.5, gui.current_device_imu_status.orientation_covariance[2]);

                var updated = new TaskCompletionSource<bool>();
                // Subscribed only after the greeting was seen, so this source completes on the
                // reply to the command.
                gui.OnDataUpdatedIMU += () => updated.TrySetResult(true);
                await gui.Send(DeviceNetworkMode.IMU, ToBytes(new DeviceImuCommand { command = "setMode", new_status = new DeviceImuStatus { operation_mode = "IMU" } }));
                var cmd = await ImuService.command.Task.WaitAsync(TimeSpan.FromSeconds(5));
                Assert.Equal("setMode", cmd.command);
                Assert.Equal("IMU", cmd.new_status.operation_mode);
                await updated.Task.WaitAsync(TimeSpan.FromSeconds(5));
                Assert.Equal("IMU", gui.current_device_imu_status.operation_mode);

                server.Stop();  // its close is no status
                // Half a second gives the close time to arrive; the status must still read IMU
                // afterwards.
                await Task.Delay(500);
                Assert.Equal("IMU", gui.current_device_imu_status.operation_mode);
                gui.Disconnect();
            }
            finally
            {
                // Stop runs again here so the port is freed even when an assert fails earlier.
                server.Stop();
            }
        }

        /// <summary>
        /// Accepts connections and does nothing, giving the camera's gui port something to connect
        /// to.
        /// </summary>
        public class Silent : WebSocketBehavior { }

        [Fact]
        public async Task CameraStreamHasItsOwnConnectionOnTheStreamPort()
        {
            // The camera uses two ports: the gui port served by Silent and the stream port served
            // by the HttpListener below.
            WebSocketDataManager.device_port_camera_gui = FreePort().ToString();
            var camera = new WebSocketServer("ws://127.0.0.1:" + WebSocketDataManager.device_port_camera_gui);
            camera.AddWebSocketService<Silent>("/");
            camera.Start();
            // .NET's listener: websocket-sharp drops a session whose first message comes while it still opens it.
            WebSocketDataManager.device_port_camera_stream = FreePort().ToString();
            var stream = new HttpListener();
            stream.Prefixes.Add("http://127.0.0.1:" + WebSocketDataManager.device_port_camera_stream + "/");
            stream.Start();
            // Server side of the stream: accept one websocket, send a DeviceCameraStream with seq
            // 7, then return the bytes of the first message received.
            var received = Task.Run(async () =>
            {
                var socket = (await (await stream.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;
                await socket.SendAsync(ToBytes(new DeviceCameraStream { seq = 7 }), WebSocketMessageType.Binary, true, CancellationToken.None);
                // 16 bytes hold the three-byte payload; the range keeps only the received count,
                // so the result is {1, 2, 3}.
                var buffer = new byte[16];
                return buffer[..(await socket.ReceiveAsync(buffer, CancellationToken.None)).Count];
            });
            try
            {
                var gui = new WebSocketDataManager(DeviceType.CAMERA);
                await gui.Connect("127.0.0.1", DeviceType.CAMERA);
                // The null-conditional keeps the wait going while no stream frame has been decoded
                // yet.
                Assert.True(SpinWait.SpinUntil(() => gui.current_device_camera_stream?.seq == 7, 5000));
                // CAMERASTREAM sends on the stream connection, so these bytes reach the
                // HttpListener socket and not Silent.
                await gui.Send(DeviceNetworkMode.CAMERASTREAM, new byte[] { 1, 2, 3 });
                Assert.Equal(new byte[] { 1, 2, 3 }, await received.WaitAsync(TimeSpan.FromSeconds(5)));
                gui.Disconnect();
            }
            finally
            {
                camera.Stop();
                stream.Close();
            }
        }

        [Fact]
        public async Task ConnectFailuresReachTheCaller()
        {
            WebSocketDataManager.device_port_imu_gui = FreePort().ToString();  // nothing listens there
            // The failure must come out of Connect as an exception rather than be absorbed inside
            // it.
            await Assert.ThrowsAnyAsync<Exception>(() => new WebSocketDataManager(DeviceType.IMU).Connect("127.0.0.1", DeviceType.IMU));
            // a manager made for IMU has no GNX connection
            await Assert.ThrowsAnyAsync<Exception>(() => new WebSocketDataManager(DeviceType.IMU).Connect("127.0.0.1", DeviceType.GNX));
        }
    }
}
