/*
 * Routes GUI traffic between a host and per-device WebSocket endpoints. The parameterless
 * constructor creates only the manager link. The DeviceType constructor creates the link for that
 * one device, or two links for CAMERA, so later Connect and Send calls must name the same device
 * or they reach a null field. Each WebSocketManager hands back whole binary messages. The matching
 * handler decodes the message with protobuf-net into its current_* field and raises the matching
 * event, and GUI code reacts by reading that field. Disconnect and DisconnectManager shut the
 * links down and swallow any failure.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Schema;
using Newtonsoft.Json;
using System.Net.WebSockets;
using Microsoft.JSInterop;
using YamlDotNet.Serialization;
using System.IO;
using ProtoBuf;
using Serializer = ProtoBuf.Serializer;

namespace Common
{
    public class WebSocketDataManager
    {
        
        public static String device_port_manager_gui = "5400";
        public static String device_port_imu_gui = "5500";
        public static String device_port_camera_gui = "5510";
        public static String device_port_camera_stream = "5511";
        public static String device_port_servo_gui = "5520";
        public static String device_port_system_gui = "5530";
        public static String device_port_sonar_gui = "5540";
        public static String device_port_gnx_gui = "5550";
        public static String device_port_radar_gui = "5560";
        public static String device_port_n5g_gui = "5570";
        public static String device_port_ml_gui = "5600";

        /// <summary>
        /// One client per endpoint. Only the ones chosen by the constructor are non-null, and every
        /// other method checks or relies on that choice.
        /// </summary>
        WebSocketManager net_manager_system;
        WebSocketManager net_manager_imu;
        WebSocketManager net_manager_camera;
        WebSocketManager net_manager_camera_stream;
        WebSocketManager net_manager_servo;
        WebSocketManager net_manager_sonar;
        WebSocketManager net_manager_gnx;
        WebSocketManager net_manager_radar;
        WebSocketManager net_manager_n5g;
        WebSocketManager net_manager_system_manager;
        WebSocketManager net_manager_ml;

        /// <summary>
        /// Latest decoded message per endpoint. Each stays null until its first message arrives and
        /// is then replaced by a new object on every later message. The handlers write these from
        /// the receive loop, so GUI code reading them may see a value change between two reads.
        /// </summary>
        public DeviceImuStatus current_device_imu_status;
        public DeviceCameraStatus current_device_camera_status;
        public DeviceServoStatus current_device_servo_status;
        public DeviceSystemStatus current_device_system_status;
        public DeviceGNXStatus current_device_gnx_status;
        public DeviceN5GStatus current_device_n5g_status;
        public DeviceRadarStatus current_device_radar_status;
        public DeviceSonarStatus current_device_sonar_status;
        public DeviceCameraStream current_device_camera_stream;
        public DeviceManagerStatus current_device_manager_status;
        public DeviceMLStatus current_device_ml_status;

        // GUI에서 사용할 Delegator
        public delegate void EventHandlerDataUpdated();
        /// <summary>
        /// The events carry no data; subscribers read the matching current_* field after the event
        /// fires. OnDataUpdatedCamera is raised for both the camera status and the camera stream,
        /// so its handlers must look at both fields.
        /// </summary>
        public event EventHandlerDataUpdated OnDataUpdatedRadar;
        public event EventHandlerDataUpdated OnDataUpdatedN5G;
        public event EventHandlerDataUpdated OnDataUpdatedIMU;
        public event EventHandlerDataUpdated OnDataUpdatedGNX;
        public event EventHandlerDataUpdated OnDataUpdatedServo;
        public event EventHandlerDataUpdated OnDataUpdatedSonar;
        public event EventHandlerDataUpdated OnDataUpdatedCamera;
        public event EventHandlerDataUpdated OnDataUpdatedSystem;
        public event EventHandlerDataUpdated OnDataUpdatedManager;
        public event EventHandlerDataUpdated OnDataUpdatedML;

        /// <summary>
        /// Set by each constructor; it stays NONE for the manager-only constructor.
        /// </summary>
        private DeviceType device_type = DeviceType.NONE;

        /// <summary>
        /// Manager-only setup. Only the MANAGER client is created, so on this instance only
        /// ConnectManager, sendManager and DisconnectManager have a client to work with. Connect
        /// and Send would reach null fields, and Disconnect does nothing.
        /// </summary>
        public WebSocketDataManager()
        {
            device_type = DeviceType.NONE;
            net_manager_system_manager = new WebSocketManager(DeviceNetworkMode.MANAGER);
            net_manager_system_manager.OnDataReceiveCallBack += Net_manager_system_manager_OnDataReceiveCallBack;

            
        }
        /// <summary>
        /// Creates the client or clients for one device type, chosen by name because DeviceType and
        /// DeviceNetworkMode number their members differently. SERVO2, G2 and NONE match no branch,
        /// so no client is created for them. The MANAGER client is never created here, so
        /// ConnectManager needs the other constructor. Each handler is attached before any Connect
        /// call, so the first message a link receives already reaches its handler.
        /// </summary>
        public WebSocketDataManager(DeviceType device_type)
        {
            this.device_type = device_type;
            if (device_type == DeviceType.IMU)
            {
                net_manager_imu = new WebSocketManager(DeviceNetworkMode.IMU);
                net_manager_imu.OnDataReceiveCallBack += Net_manager_imu_OnDataReceiveCallBack;
            }
            else if (device_type == DeviceType.CAMERA)
            {
                net_manager_camera = new WebSocketManager(DeviceNetworkMode.CAMERA);
                net_manager_camera.OnDataReceiveCallBack += Net_manager_camera_OnDataReceiveCallBack;
                // CAMERA gets a second client for the stream endpoint; Connect(CAMERA) later opens
                // both links.
                net_manager_camera_stream = new WebSocketManager(DeviceNetworkMode.CAMERASTREAM);
                net_manager_camera_stream.OnDataReceiveCallBack += Net_manager_camera_stream_OnDataReceiveCallBack;
            }
            else if (device_type == DeviceType.SERVO)
            {
                net_manager_servo = new WebSocketManager(DeviceNetworkMode.SERVO);
                net_manager_servo.OnDataReceiveCallBack += Net_manager_servo_OnDataReceiveCallBack;
            }
            else if (device_type == DeviceType.SONAR)
            {
                net_manager_sonar = new WebSocketManager(DeviceNetworkMode.SONAR);
                net_manager_sonar.OnDataReceiveCallBack += Net_manager_sonar_OnDataReceiveCallBack;
            }
            else if (device_type == DeviceType.GNX)
            {
                net_manager_gnx = new WebSocketManager(DeviceNetworkMode.GNX);
                net_manager_gnx.OnDataReceiveCallBack += Net_manager_gnx_OnDataReceiveCallBack;
            }
            else if (device_type == DeviceType.RADAR)
            {
                net_manager_radar = new WebSocketManager(DeviceNetworkMode.RADAR);
                net_manager_radar.OnDataReceiveCallBack += Net_manager_radar_OnDataReceiveCallBack;
            }
            else if (device_type == DeviceType.N5G)
            {
                net_manager_n5g = new WebSocketManager(DeviceNetworkMode.N5G);
                net_manager_n5g.OnDataReceiveCallBack += Net_manager_n5g_OnDataReceiveCallBack;
            }
            else if (device_type == DeviceType.SYSTEM)
            {
                net_manager_system = new WebSocketManager(DeviceNetworkMode.SYSTEM);
                net_manager_system.OnDataReceiveCallBack += Net_manager_system_OnDataReceiveCallBack;
            }
            else if (device_type == DeviceType.ML)
            {
                net_manager_ml = new WebSocketManager(DeviceNetworkMode.ML);
                net_manager_ml.OnDataReceiveCallBack += Net_manager_ml_OnDataReceiveCallBack;
            }
            
        }

        /// <summary>
        /// Each handler wraps the complete message in a stream and lets protobuf-net build a new
        /// status object, then stores it and raises the event. A buffer that doesn't decode as this
        /// type throws inside the receive loop: the field keeps its old value, no event is raised,
        /// and that link's loop ends.
        /// </summary>
        private void Net_manager_n5g_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_n5g_status = Serializer.Deserialize<DeviceN5GStatus>(stream);
            this.OnDataUpdatedN5G?.Invoke();
        }

        private void Net_manager_radar_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_radar_status = Serializer.Deserialize<DeviceRadarStatus>(stream);
            this.OnDataUpdatedRadar?.Invoke();
        }

        /// <summary>
        /// This is the only handler attached by the parameterless constructor; it feeds
        /// current_device_manager_status.
        /// </summary>
        private void Net_manager_system_manager_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_manager_status = Serializer.Deserialize<DeviceManagerStatus>(stream);
            this.OnDataUpdatedManager?.Invoke();
        }

        private void Net_manager_sonar_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_sonar_status = Serializer.Deserialize<DeviceSonarStatus>(stream);
            this.OnDataUpdatedSonar?.Invoke();
        }

        private void Net_manager_gnx_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_gnx_status = Serializer.Deserialize<DeviceGNXStatus>(stream);
            this.OnDataUpdatedGNX?.Invoke();
        }

        /// <summary>
        /// Event subscribers run on the receive loop, so the next IMU message isn't read until
        /// every OnDataUpdatedIMU handler has returned.
        /// </summary>
        private void Net_manager_imu_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_imu_status = Serializer.Deserialize<DeviceImuStatus>(stream);
            this.OnDataUpdatedIMU?.Invoke();
        }

        private void Net_manager_camera_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_camera_status = Serializer.Deserialize<DeviceCameraStatus>(stream);
            this.OnDataUpdatedCamera?.Invoke();
        }

        private void Net_manager_servo_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_servo_status = Serializer.Deserialize<DeviceServoStatus>(stream);
            this.OnDataUpdatedServo?.Invoke();
        }

        private void Net_manager_system_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_system_status = Serializer.Deserialize<DeviceSystemStatus>(stream);
            this.OnDataUpdatedSystem?.Invoke();
        }

        /// <summary>
        /// The stream link decodes into its own field but raises the same camera event as the
        /// status link, so one camera subscriber fires for messages from both sockets.
        /// </summary>
        private void Net_manager_camera_stream_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_camera_stream = Serializer.Deserialize<DeviceCameraStream>(stream);
            this.OnDataUpdatedCamera?.Invoke();
        }
        /// <summary>
        /// ML messages go to current_device_ml_status; only an instance built with DeviceType.ML
        /// ever receives them.
        /// </summary>
        private void Net_manager_ml_OnDataReceiveCallBack(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            this.current_device_ml_status = Serializer.Deserialize<DeviceMLStatus>(stream);
            this.OnDataUpdatedML?.Invoke();
        }
        /// <summary>
        /// Opens the manager link on device_port_manager_gui. This needs the parameterless
        /// constructor; otherwise the client is null and the call throws. The task completes once
        /// the handshake is done, and messages then arrive through the background receive loop.
        /// </summary>
        public async Task ConnectManager(String ip)
        {
            await net_manager_system_manager.Connect(ip, WebSocketDataManager.device_port_manager_gui);
        }

        /// <summary>
        /// Connects the client or clients for network_type to ip on that endpoint's port.
        /// network_type must be the type given to the constructor, because every other client is
        /// null. NONE, SERVO2 and G2 match no branch, so the call returns without connecting
        /// anything.
        /// </summary>
        public async Task Connect(String ip, DeviceType network_type)
        {
            try
            {
                if (network_type == DeviceType.IMU)
                {
                    await net_manager_imu.Connect(ip, WebSocketDataManager.device_port_imu_gui);
                }
                if (network_type == DeviceType.CAMERA)
                {
                    // The status link is opened first; if it fails, the stream link is not
                    // attempted and the exception reaches the caller.
                    await net_manager_camera.Connect(ip, WebSocketDataManager.device_port_camera_gui);
                    await net_manager_camera_stream.Connect(ip, WebSocketDataManager.device_port_camera_stream);
                }
                if (network_type == DeviceType.SERVO)
                {
                    await net_manager_servo.Connect(ip, WebSocketDataManager.device_port_servo_gui);
                }
                if (network_type == DeviceType.SONAR)
                {
                    await net_manager_sonar.Connect(ip, WebSocketDataManager.device_port_sonar_gui);
                }
                if (network_type == DeviceType.GNX)
                {
                    await net_manager_gnx.Connect(ip, WebSocketDataManager.device_port_gnx_gui);
                }
                if (network_type == DeviceType.RADAR)
                {
                    await net_manager_radar.Connect(ip, WebSocketDataManager.device_port_radar_gui);
                }
                if (network_type == DeviceType.N5G)
                {
                    await net_manager_n5g.Connect(ip, WebSocketDataManager.device_port_n5g_gui);
                }
                if (network_type == DeviceType.SYSTEM)
                {
                    await net_manager_system.Connect(ip, WebSocketDataManager.device_port_system_gui);
                }
                if (network_type == DeviceType.ML)
                {
                    await net_manager_ml.Connect(ip, WebSocketDataManager.device_port_ml_gui);
                }

            }
            catch (Exception ex)
            {
                // Rethrows the same exception with its original stack, so callers see exactly what
                // the client threw.
                throw;
            }
        }
        /// <summary>
        /// Sends buffer as one binary message over the manager link. This has the same constructor
        /// requirement as ConnectManager, and the link must already be connected.
        /// </summary>
        public async Task sendManager(byte[] buffer)
        {
            await net_manager_system_manager.SendMessageAsync(buffer);
        }
        //! 데이터 전송 함수
        public async Task Send(DeviceNetworkMode network_mode, byte[] buffer)
        {
            // Sends buffer as one binary message to the client chosen by network_mode. Unlike
            // Connect, this takes DeviceNetworkMode, so CAMERA and CAMERASTREAM select the two
            // camera links separately. NONE, MANAGER and G2 send nothing. The chosen client must
            // exist and be connected, or the call throws.
            try
            {
                if (network_mode == DeviceNetworkMode.IMU)
                {
                    await net_manager_imu.SendMessageAsync(buffer);
                }
                if (network_mode == DeviceNetworkMode.CAMERA)
                {
                    await net_manager_camera.SendMessageAsync(buffer);
                }
                if (network_mode == DeviceNetworkMode.CAMERASTREAM)
                {
                    await net_manager_camera_stream.SendMessageAsync(buffer);
                }
                if (network_mode == DeviceNetworkMode.SERVO)
                {
                    await net_manager_servo.SendMessageAsync(buffer);
                }
                if (network_mode == DeviceNetworkMode.SONAR)
                {
                    await net_manager_sonar.SendMessageAsync(buffer);
                }
                if (network_mode == DeviceNetworkMode.GNX)
                {
                    await net_manager_gnx.SendMessageAsync(buffer);
                }
                if (network_mode == DeviceNetworkMode.RADAR)
                {
                    await net_manager_radar.SendMessageAsync(buffer);
                }
                if (network_mode == DeviceNetworkMode.N5G)
                {
                    await net_manager_n5g.SendMessageAsync(buffer);
                }
                if (network_mode == DeviceNetworkMode.SYSTEM)
                {
                    await net_manager_system.SendMessageAsync(buffer);
                }
                if (network_mode == DeviceNetworkMode.ML)
                {
                    await net_manager_ml.SendMessageAsync(buffer);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Cancels the manager link's token and starts its close. Any exception is caught and
        /// discarded, so this method does not throw.
        /// </summary>
        public void DisconnectManager()
        {
            try
            {
                if (net_manager_system_manager != null)
                {
                    this.net_manager_system_manager.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Shuts down every device client that exists, each inside its own try so that one failure
        /// doesn't skip the rest. Null clients are passed over and errors are discarded. The
        /// manager link stays open; only DisconnectManager closes it.
        /// </summary>
        public void Disconnect()
        {

            try
            {
                if (net_manager_imu != null)
                {
                    this.net_manager_imu.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                if (net_manager_camera != null)
                {
                    this.net_manager_camera.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                if (net_manager_camera_stream != null)
                {
                    this.net_manager_camera_stream.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                if (net_manager_servo != null)
                {
                    this.net_manager_servo.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                if (net_manager_sonar != null)
                {
                    this.net_manager_sonar.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                if (net_manager_gnx != null)
                {
                    this.net_manager_gnx.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                if (net_manager_radar != null)
                {
                    this.net_manager_radar.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                if (net_manager_n5g != null)
                {
                    this.net_manager_n5g.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                if (net_manager_system != null)
                {
                    this.net_manager_system.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
            try
            {
                if (net_manager_ml != null)
                {
                    this.net_manager_ml.shutdown();

                }
            }
            catch (Exception ex)
            {

            }
        }

    }
}
