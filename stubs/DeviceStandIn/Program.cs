// Stands in for the device. It is not the device's software, only a plain program that lets the GUI
// run: it serves the device's websocket services on 127.0.0.1 (the manager through the project's
// own WebSocketManagerServer), keeps state, and computes every reply from what it was sent or from
// this machine. It also answers plain HTTP on 4200 and 8888, where the device's terminal and
// notebook would be. Start it from the repository root:
//   dotnet run --project stubs/DeviceStandIn -- [--device-type imu] [--interface-type e1-pro]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Common;
using ProtoBuf;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace DeviceStandIn;

static class Program
{
    /// <summary>Held by every reply and every tick: the state is one device's.</summary>
    public static readonly object Gate = new();
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static WebSocketManagerServer managerServer;   // kept referenced: its finalizer stops the server
    static readonly List<WebSocketServer> servers = new();
    static readonly string[] types = { "imu", "camera", "servo", "servo2", "sonar", "gnx", "radar", "n5g", "eio", "g2" };

    static int Port(string p) => int.Parse(p);
    public static byte[] Pb<T>(T m) { var s = new MemoryStream(); Serializer.Serialize(s, m); return s.ToArray(); }
    static T Un<T>(byte[] b) => Serializer.Deserialize<T>(new MemoryStream(b));

    static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // websocket-sharp blocks pool threads while it waits (pings, sends); keep enough of them at hand
        ThreadPool.SetMinThreads(32, 32);
        string type = "", iface = "e1-pro";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--device-type" && i + 1 < args.Length) type = args[++i].Trim().ToLowerInvariant();
            else if (args[i] == "--interface-type" && i + 1 < args.Length) iface = args[++i].Trim();
            else
            {
                bool help = args[i] is "-h" or "--help";
                (help ? Console.Out : Console.Error).WriteLine("usage: DeviceStandIn [--device-type " + string.Join("|", types) + "] [--interface-type NAME]\n" +
                    "  --device-type     the type the manager reports (default: none, so the dashboard shows its wizard)\n" +
                    "  --interface-type  the interface type of the manager and the IMU (default: e1-pro)");
                return help ? 0 : 2;
            }
        }
        if (type != "" && !types.Contains(type)) { Console.Error.WriteLine("unknown device type: " + type); return 2; }

        var manager = new Manager(type, iface);
        var imu = new Imu(iface);
        var sys = new SystemInfo();
        var ml = new Ml();
        string Ns() => manager.S.ros_name_space;
        string Fr() => manager.S.ros_frame_id;
        DeviceSystemStatus lastSystem = sys.Read(Ns(), Fr());

        managerServer = new WebSocketManagerServer(Port(WebSocketDataManager.device_port_manager_gui));
        WebSocketManagerServer.OnMessageReceived += (target, cmd) => target.send(manager.Handle(cmd));

        Serve(WebSocketDataManager.device_port_system_gui, "system", b =>
        {
            DevLog.Add("system", "info", Un<DeviceSystemCommand>(b).command ?? "");
            return Pb(lastSystem);
        });
        Serve(WebSocketDataManager.device_port_imu_gui, "imu", b =>
        {
            var c = Un<DeviceImuCommand>(b);
            string r = imu.Command(c);
            DevLog.Add("imu", r.StartsWith("error") ? "warn" : "info", c.command + ": " + r);
            return Pb(imu.Sample(T, Ns(), Fr()));
        });
        Serve(WebSocketDataManager.device_port_ml_gui, "ml", b =>
        {
            var c = Un<DeviceMLCommand>(b);
            string r = ml.Command(c);
            DevLog.Add("ml", r.StartsWith("error") ? "error" : "info", c.command + ": " + r);
            return Pb(ml.Status());
        });
        // these streams take no command: what arrives is logged and answered with the current status
        Serve(WebSocketDataManager.device_port_gnx_gui, "gnx", b => Unasked("gnx", b, Sensors.Gnx(T, Ns(), Fr())));
        Serve(WebSocketDataManager.device_port_radar_gui, "radar", b => Unasked("radar", b, Sensors.Radar(T, Ns(), Fr())));
        Serve(WebSocketDataManager.device_port_servo_gui, "servo", b => Unasked("servo", b, Sensors.Servo(T, Ns(), Fr())));
        Serve(WebSocketDataManager.device_port_sonar_gui, "sonar", b => Unasked("sonar", b, new DeviceSonarStatus { name_space = Ns(), frame_id = Fr() }));
        Http(4200, "terminal");
        Http(8888, "notebook");
        Console.WriteLine($"Device stand-in: device type '{type}', interface type '{iface}'. On 127.0.0.1: IMU 5500, servo 5520, " +
                          "system 5530, sonar 5540, GNX 5550, radar 5560, ML 5600, HTTP 4200 and 8888; the manager on 5400 (its server binds 0.0.0.0)");

        // 20 ticks a second: IMU every tick, radar/servo/sonar every 2nd, ML progress every 5th, system/GNX every 10th
        var next = clock.Elapsed;
        for (long n = 0; ; n++)
        {
            var out_ = new List<(string, byte[])>();
            lock (Gate)
            {
                double t = T;
                var s = imu.Sample(t, Ns(), Fr());
                ml.Sample(s);
                out_.Add((WebSocketDataManager.device_port_imu_gui, Pb(s)));
                if (n % 2 == 0)
                {
                    out_.Add((WebSocketDataManager.device_port_radar_gui, Pb(Sensors.Radar(t, Ns(), Fr()))));
                    out_.Add((WebSocketDataManager.device_port_servo_gui, Pb(Sensors.Servo(t, Ns(), Fr()))));
                    out_.Add((WebSocketDataManager.device_port_sonar_gui, Pb(new DeviceSonarStatus { name_space = Ns(), frame_id = Fr() })));
                }
                if (n % 5 == 0 && ml.Active) { ml.Step(); out_.Add((WebSocketDataManager.device_port_ml_gui, Pb(ml.Status()))); }
                if (n % 10 == 0)
                {
                    lastSystem = sys.Read(Ns(), Fr());
                    out_.Add((WebSocketDataManager.device_port_system_gui, Pb(lastSystem)));
                    out_.Add((WebSocketDataManager.device_port_gnx_gui, Pb(Sensors.Gnx(t, Ns(), Fr()))));
                }
            }
            foreach (var (port, bytes) in out_)
                foreach (var client in Service.Open(port)) client.Push(bytes);
            next += TimeSpan.FromMilliseconds(50);
            var wait = next - clock.Elapsed;
            if (wait > TimeSpan.Zero) Thread.Sleep(wait); else next = clock.Elapsed;
        }
    }

    static double T => clock.Elapsed.TotalSeconds;

    static byte[] Unasked<TStatus>(string name, byte[] b, TStatus status)
    {
        DevLog.Add(name, "warn", $"{b.Length} bytes received; this service takes no command");
        return Pb(status);
    }

    /// <summary>A websocket service on 127.0.0.1:port; each message is answered to its sender.</summary>
    static void Serve(string port, string name, Func<byte[], byte[]> handle)
    {
        var server = new WebSocketServer(IPAddress.Loopback, Port(port));
        server.Log.Output = (_, _) => { };   // a client that goes away is logged as "client disconnected"
        // No sweeping: it pings every client each minute and drops those whose pong is late, and
        // on a small machine its waits can make a busy but healthy client late.
        server.KeepClean = false;
        server.AddWebSocketService<Service>("/", s => { s.Name = name; s.Port = port; s.Handle = handle; });
        server.Start();
        servers.Add(server);
    }

    class Service : WebSocketBehavior
    {
        static readonly List<Service> open = new();
        public string Name, Port; public Func<byte[], byte[]> Handle;
        int sending;

        public static Service[] Open(string port) { lock (open) return open.Where(s => s.Port == port).ToArray(); }

        /// <summary>Sends a stream frame, or drops it while this client has not taken the last one yet.</summary>
        public void Push(byte[] frame)
        {
            if (Interlocked.Exchange(ref sending, 1) == 1) return;
            System.Threading.Tasks.Task.Run(() =>
            {
                try { Send(frame); } catch { }
                finally { sending = 0; }
            });
        }

        protected override void OnOpen()
        {
            lock (open) open.Add(this);
            DevLog.Add(Name, "debug", "client connected");
        }
        protected override void OnClose(CloseEventArgs e)
        {
            lock (open) open.Remove(this);
            DevLog.Add(Name, "debug", "client disconnected");
        }
        protected override void OnMessage(MessageEventArgs e)
        {
            byte[] reply;
            try { lock (Gate) reply = Handle(e.RawData); }
            catch (Exception ex) { DevLog.Add(Name, "error", "cannot handle a message: " + ex.Message); return; }
            Send(reply);
        }
    }

    /// <summary>A page where the device's terminal (4200) or notebook (8888) would be.</summary>
    static void Http(int port, string what)
    {
        // a plain socket: HttpListener can fail to start while a connection is already waiting
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                using var client = listener.AcceptTcpClient();
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    // the request line "GET /path?query HTTP/1.1", then the headers up to an empty line
                    var request = reader.ReadLine()?.Split(' ');
                    if (request == null || request.Length < 2) continue;
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    var url = new Uri("http://127.0.0.1" + request[1]);
                    string path = url.AbsolutePath, query = url.Query.TrimStart('?');
                    DevLog.Add(what, "info", $"{request[0]} {path}{(query == "" ? "" : "?" + query)}");
                    var html = $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Device {what} (stand-in)</title></head>" +
                        $"<body style=\"font-family:sans-serif;margin:2em\"><h2>Device {what}</h2>" +
                        $"<p>This page stands in for the device's {what} on port {port}; no {what} runs here.</p>" +
                        $"<p>Path: <code id=\"path\">{WebUtility.HtmlEncode(path)}</code></p>" +
                        $"<p>Query: <code id=\"query\">{WebUtility.HtmlEncode(query)}</code></p></body></html>";
                    var bytes = Encoding.UTF8.GetBytes(html);
                    stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n"));
                    stream.Write(bytes);
                }
                catch (Exception e) { DevLog.Add(what, "error", e.Message); }
            }
        }) { IsBackground = true }.Start();
    }
}

/// <summary>The device's manager: configuration, device type, serial number, versions and the log.</summary>
class Manager
{
    public readonly DeviceManagerStatus S = new();

    public Manager(string type, string iface)
    {
        S.device_type = type;
        S.interface_type = iface;
        // from this machine: serial from its machine id, versions from its OS, kernel and this program
        var id = Read("/etc/machine-id") ?? Environment.MachineName;
        S.device_serial_number = "SI-" + id[..Math.Min(12, id.Length)].ToUpperInvariant();
        S.device_swu_version = (File.Exists("/etc/os-release") ? File.ReadLines("/etc/os-release")
            .FirstOrDefault(l => l.StartsWith("PRETTY_NAME="))?[12..].Trim('"') : null) ?? Environment.OSVersion.VersionString;
        S.device_firmware_version = Read("/proc/sys/kernel/osrelease") ?? Environment.OSVersion.Version.ToString();
        S.device_dcm_version = "stand-in " + typeof(Manager).Assembly.GetName().Version + " on .NET " + Environment.Version;
        S.network_ip = "127.0.0.1";   // where this stand-in listens
        S.network_ip_mask = "255.0.0.0";
        S.network_ip_gateway = S.network_ip_ntp_server = "127.0.0.1";
        S.time_sync_mode = "NTP";
        S.ros2_distro_list = "humble iron jazzy";
        RosDefaults();
    }

    static string Read(string path) { try { return File.ReadAllText(path).Trim(); } catch { return null; } }

    void RosDefaults()
    {
        S.ros_name_space = "id001"; S.ros_frame_id = "base_link"; S.ros2_domain_id = "0";
        S.dds_mode = "rmw_fastrtps_cpp"; S.ros2_distro = "humble";
    }

    public DeviceManagerStatus Handle(DeviceManagerCommand c)
    {
        lock (Program.Gate)
        {
            string cmd = c?.command ?? "", note = "", level = "info";
            var n = c?.new_status;
            switch (cmd)
            {
                case "STATUS": case "LOG": case "DCMRESET": case "REBOOT": case "RESYNC":
                    break;
                case "SAVECONFIG": case "SAVECONFIGREBOOT":
                    if (n == null) { level = "warn"; note = ": no configuration sent"; break; }
                    note = Apply(n);
                    if (note.Contains("not applied")) level = "warn";
                    break;
                case "WIZARD":
                    if (!string.IsNullOrWhiteSpace(n?.device_type)) S.device_type = n.device_type.Trim().ToLowerInvariant();
                    if (!string.IsNullOrWhiteSpace(n?.device_serial_number)) S.device_serial_number = n.device_serial_number.Trim();
                    note = $": device type '{S.device_type}' serial {S.device_serial_number}";
                    break;
                case "DCMPARAM":
                    RosDefaults();
                    note = ": ROS 2 parameters back to their defaults";
                    break;
                default:
                    level = "warn"; note = ": unknown command";
                    break;
            }
            DevLog.Add("manager", level, cmd + note);
            var r = Serializer.DeepClone(S);
            r.command_reply = cmd + (note == ": unknown command" ? "FAILED" : "DONE");
            if (cmd == "LOG") r.device_log.AddRange(DevLog.Entries());
            return r;
        }
    }

    /// <summary>Applies the configuration fields sent; says what it did and what it left.</summary>
    string Apply(DeviceManagerStatus n)
    {
        var done = new List<string>(); var left = new List<string>();
        void Ip(string v, string name, Action<string> set)
        {
            if (v == null) return;
            if (IPAddress.TryParse(v.Trim(), out _)) { set(v.Trim()); done.Add(name + " " + v.Trim()); } else left.Add(name + " '" + v + "'");
        }
        void Text(string v, string name, Action<string> set) { if (!string.IsNullOrWhiteSpace(v)) { set(v.Trim()); done.Add(name + " " + v.Trim()); } }
        if (n.network_ip != null && n.network_ip.Trim() != S.network_ip)
            left.Add($"network_ip {n.network_ip} (this stand-in listens on {S.network_ip} only)");
        Ip(n.network_ip_mask, "mask", v => S.network_ip_mask = v);
        Ip(n.network_ip_gateway, "gateway", v => S.network_ip_gateway = v);
        Ip(n.network_ip_ntp_server, "ntp", v => S.network_ip_ntp_server = v);
        Text(n.time_sync_mode, "time sync", v => S.time_sync_mode = v);
        Text(n.ros_name_space, "name space", v => S.ros_name_space = v);
        Text(n.ros_frame_id, "frame id", v => S.ros_frame_id = v);
        if (n.ros2_domain_id != null)
        {
            if (int.TryParse(n.ros2_domain_id.Trim(), out var d) && d >= 0 && d <= 232) { S.ros2_domain_id = d.ToString(); done.Add("domain id " + d); }
            else left.Add("domain id '" + n.ros2_domain_id + "'");
        }
        Text(n.dds_mode, "dds", v => S.dds_mode = v);
        if (!string.IsNullOrWhiteSpace(n.ros2_distro))
        {
            if (S.ros2_distro_list.Split(' ').Contains(n.ros2_distro.Trim())) Text(n.ros2_distro, "distro", v => S.ros2_distro = v);
            else left.Add("distro '" + n.ros2_distro + "'");
        }
        return ": " + string.Join("; ", done) + (left.Count > 0 ? "; not applied: " + string.Join("; ", left) : "");
    }
}

/// <summary>What the device received, per service: the console sees it all, LOG the latest 20 lines each.</summary>
static class DevLog
{
    static readonly string[] services = { "manager", "system", "imu", "gnx", "radar", "servo", "sonar", "ml", "terminal", "notebook" };
    class Line { public string Time, Level, Text; public int Count = 1; }
    static readonly Dictionary<string, List<Line>> lines = new();

    public static void Add(string service, string level, string text)
    {
        text = text.Replace(',', ';').Replace('\n', ' ');   // LogMonitor splits an entry at commas
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        Console.WriteLine($"{now} [{level}] {service}: {text}");
        lock (lines)
        {
            if (!lines.TryGetValue(service, out var l)) lines[service] = l = new List<Line>();
            var last = l.LastOrDefault();
            if (last != null && last.Text == text && last.Level == level) { last.Count++; last.Time = now; return; }
            l.Add(new Line { Time = now, Level = level, Text = text });
            if (l.Count > 20) l.RemoveAt(0);
        }
    }

    /// <summary>One entry per service, as LogMonitor reads them: "title,line,line...".</summary>
    public static List<string> Entries()
    {
        lock (lines)
            return services.Select(s => s + "," + (lines.TryGetValue(s, out var l)
                ? string.Join(",", l.Select(x => $"{x.Time} [{x.Level}] {x.Text}" + (x.Count > 1 ? $" (x{x.Count})" : "")))
                : "[-] nothing received")).ToList();
    }
}
