/*
 * Declares enums for asset install and lifecycle state, device kinds, network link kinds, log
 * levels and two network interface names. Every member has an explicit number, so reordering the
 * members keeps their values.
 */
using System.Xml.Schema;
using Newtonsoft.Json;
using System.Net.WebSockets;
using Microsoft.JSInterop;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using ProtoBuf;


namespace Common
{
    #region Protobuf_Enum
	//! install 상태
    public enum AssetState
    {
        Installed = 0,
        None = 1
    }
	//! 라이프사이클
    public enum AssetLifeCycle
    {
        Running = 0,
        Stop = 1,
        Intializing = 2,
        Error = 3
    }

    public enum DeviceType
    {
        IMU = 0,
        CAMERA = 1,
        SERVO = 2,
        SERVO2 = 3,
        SYSTEM = 4,
        SONAR = 5,
        GNX = 6,
        EIO = 7,
        N5G = 8,
        RADAR = 9,
        NONE = 10,
        ML = 11,
        G2 = 12
        
    }
    /// <summary>
    /// Numbers differ from DeviceType for the same name (CAMERA is 1 there and 2 here), so map
    /// between the two by name, as WebSocketDataManager does, rather than by casting.
    /// </summary>
    public enum DeviceNetworkMode
    {
        NONE = 0,
        IMU = 1,
        CAMERA = 2,
        CAMERASTREAM = 3,
        SERVO = 4,
        SONAR = 5,
        GNX = 6,
        SYSTEM = 7,
        MANAGER = 8,
        RADAR = 9,
        N5G = 10,
        ML = 11,
        G2 = 12
    }
    public enum LogType
    {
        INFO = 0,
		DEBUG = 1,
        WARN = 2,
        ERROR = 3
    }
    public enum NetworkInterfaceNames
    {
        usb0 = 0,
        br0 = 1
    }
    #endregion

}
