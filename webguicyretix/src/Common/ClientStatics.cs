/*
 * Holds the device address and two shared WebSocketDataManager instances, one for the manager
 * socket and one for the current device socket, and re-raises their update events as static events
 * that pages subscribe to. Each connect call builds a new instance, chains its events to the
 * static ones, then connects to device_ip, so device_ip must be set first. Sends serialize a
 * command with protobuf-net and hand the bytes to the matching socket, swallowing any exception.
 * The shutdown methods do nothing when no instance has been created.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ProtoBuf;

namespace Common
{
    /// <summary>
    /// One per app: the device address and the websockets every page shares.
    /// </summary>
    public static class ClientStatics
    {
        public static bool debug_mode = false;
        public static string device_debug_ip = "";
        /// <summary>
        /// The address every connect call uses.
        /// </summary>
        public static string device_ip = "";
        public static DeviceType device_type = DeviceType.NONE;

        /// <summary>
        /// Replaced on each connectWebsocketNetwork without disconnecting the previous instance, so
        /// pages shut it down first.
        /// </summary>
        public static WebSocketDataManager ref_net;
        public static WebSocketDataManager ref_net_manager;

        public static bool wait_to_started = false;
        public static DateTime wait_to_datetime = DateTime.Now;
        public static string unix_timestamp = "";

        public delegate void EventHandlerDataUpdated();
        public static event EventHandlerDataUpdated OnDataManagerUpdated;
        public static event EventHandlerDataUpdated OnDataUpdatedSystem;
        public static event EventHandlerDataUpdated OnDataUpdatedIMU;
        public static event EventHandlerDataUpdated OnDataUpdatedGNX;
        public static event EventHandlerDataUpdated OnDataUpdatedRADAR;
        public static event EventHandlerDataUpdated OnDataUpdatedML;
        public static event EventHandlerDataUpdated OnDataUpdatedServo;
        public static event EventHandlerDataUpdated OnDataUpdatedSonar;

        public static void updateTime()
        {
            // Whole seconds since the Unix epoch, in UTC, as text.
            unix_timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        public static async Task connectWebsocketManagerNetwork()
        {
            ref_net_manager = new WebSocketDataManager();
            // The lambda looks up the static event at each update, so pages that subscribe or
            // unsubscribe later are still handled correctly.
            ref_net_manager.OnDataUpdatedManager += () => OnDataManagerUpdated?.Invoke();
            // Not inside a try, so a failed manager connect reaches the caller.
            await ref_net_manager.ConnectManager(device_ip);
        }

        /// <summary>
        /// A device that does not answer leaves the page without data: the pages await this in
        /// async void handlers, where an exception would end the app.
        /// </summary>
        public static async Task connectWebsocketNetwork(DeviceType type)
        {
            // The lambdas below tie this instance's events to the static events, so page
            // subscriptions survive a reconnect.
            ref_net = new WebSocketDataManager(type);
            ref_net.OnDataUpdatedSystem += () => OnDataUpdatedSystem?.Invoke();
            ref_net.OnDataUpdatedIMU += () => OnDataUpdatedIMU?.Invoke();
            ref_net.OnDataUpdatedGNX += () => OnDataUpdatedGNX?.Invoke();
            ref_net.OnDataUpdatedRadar += () => OnDataUpdatedRADAR?.Invoke();
            ref_net.OnDataUpdatedML += () => OnDataUpdatedML?.Invoke();
            ref_net.OnDataUpdatedServo += () => OnDataUpdatedServo?.Invoke();
            ref_net.OnDataUpdatedSonar += () => OnDataUpdatedSonar?.Invoke();
            try
            {
                await ref_net.Connect(device_ip, type);
            }
            catch (Exception ex)
            {
            }
        }

        public static void shutdownWebsocketNetwork()
        {
            // The null-conditional makes this a no-op before the first connect.
            ref_net?.Disconnect();
        }

        public static void shutdownWebsocketManagerNetwork()
        {
            ref_net_manager?.DisconnectManager();
        }

        /// <summary>
        /// A send while the socket is not open fails quietly here; WebSocketDataManager.Send throws.
        /// </summary>
        public static async Task sendWebsocketNetwork(DeviceNetworkMode mode, byte[] buffer)
        {
            try
            {
                await ref_net.Send(mode, buffer);
            }
            catch (Exception ex)
            {
            }
        }

        static byte[] Serialize<T>(T command)
        {
            // Serializes into memory and returns the bytes that the send methods pass on
            // unchanged.
            MemoryStream stream = new MemoryStream();
            Serializer.Serialize(stream, command);
            return stream.ToArray();
        }

        public static async Task SendFinalManager(DeviceManagerCommand command)
        {
            try
            {
                // A null ref_net_manager and a socket that is not open both end in the catch, so
                // the caller sees no error.
                await ref_net_manager.sendManager(Serialize(command));
            }
            catch (Exception ex)
            {
            }
        }

        public static Task SendFinalSystem(DeviceSystemCommand command)
        {
            // Uses the device socket in SYSTEM mode, so it needs connectWebsocketNetwork, not the
            // manager connection.
            return sendWebsocketNetwork(DeviceNetworkMode.SYSTEM, Serialize(command));
        }

        public static Task SendFinalML(DeviceMLCommand command)
        {
            return sendWebsocketNetwork(DeviceNetworkMode.ML, Serialize(command));
        }

        /// <summary>
        /// Roll, pitch and yaw in x, y and z, in degrees; FromQ2 gives pitch in x, yaw in y and
        /// roll in z.
        /// </summary>
        public static Config.Vector3 QuaternionToEuler(Config.Quaternion q)
        {
            Config.Vector3 v = Config.Helper.FromQ2(q);
            // Example: ToQ(30, 20, 10) gives FromQ2 x 20, y 30, z 10, which this reorders to x 10,
            // y 20, z 30.
            return new Config.Vector3 { x = v.z, y = v.x, z = v.y };
        }
    }
}
