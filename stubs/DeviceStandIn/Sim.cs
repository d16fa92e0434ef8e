// Stands in for the device: the simulated sensors (IMU, GNX, radar, servo) and the system figures
// read from this machine. Every value is computed from the time since start, from the commands
// received, or from /proc, /sys and the disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;

namespace DeviceStandIn;

/// <summary>The IMU: a slow rocking motion with the occasional shake (8 s in every 60 s).</summary>
class Imu
{
    public string mode = "NDOF", iface;
    public int calib_sys, calib_gyro = 1, calib_acc = 1, calib_mag;
    // Sensors each operation mode uses: a(cc), g(yro), m(ag), f(usion: orientation is reported).
    static readonly Dictionary<string, string> modes = new()
    {
        ["ACCONLY"] = "a", ["MAGONLY"] = "m", ["GYROONLY"] = "g", ["ACCMAG"] = "am", ["ACCGYRO"] = "ag",
        ["MAGGYRO"] = "mg", ["AMG"] = "amg", ["IMU"] = "agf", ["COMPASS"] = "amf", ["M4G"] = "amf",
        ["NDOF_FMC_OFF"] = "amgf", ["NDOF"] = "amgf",
    };

    public Imu(string iface) { this.iface = iface; }

    static (double w, double x, double y, double z) Attitude(double t)
    {
        double c = t % 60, shake = c >= 50 && c < 58 ? 0.15 * Math.Sin(2 * Math.PI * 3 * t) : 0;
        double r = 0.35 * Math.Sin(2 * Math.PI * t / 11) + shake, p = 0.25 * Math.Sin(2 * Math.PI * t / 7 + 1),
               y = 0.8 * Math.Sin(2 * Math.PI * t / 23);
        double cr = Math.Cos(r / 2), sr = Math.Sin(r / 2), cp = Math.Cos(p / 2), sp = Math.Sin(p / 2),
               cy = Math.Cos(y / 2), sy = Math.Sin(y / 2);
        return (cr * cp * cy + sr * sp * sy, sr * cp * cy - cr * sp * sy, cr * sp * cy + sr * cp * sy, cr * cp * sy - sr * sp * cy);
    }

    static (double w, double x, double y, double z) Mul((double w, double x, double y, double z) a, (double w, double x, double y, double z) b) =>
        (a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z, a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
         a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x, a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w);

    /// <summary>A world vector as the body sees it: conj(q) v q.</summary>
    static DeviceImuVector3 ToBody((double w, double x, double y, double z) q, double x, double y, double z)
    {
        var c = (q.w, -q.x, -q.y, -q.z);
        var r = Mul(Mul(c, (0, x, y, z)), q);
        return new DeviceImuVector3 { x = r.x, y = r.y, z = r.z };
    }

    public DeviceImuStatus Sample(double t, string ns, string frame)
    {
        string use = modes[mode];
        var q = Attitude(t);
        // Angular velocity in the body frame from the change of attitude over 1 ms: 2 vec(conj(q) q').
        const double h = 0.001;
        var d = Mul((q.w, -q.x, -q.y, -q.z), Attitude(t + h));
        double s = d.w < 0 ? -2 / h : 2 / h;
        var s_ = new DeviceImuStatus { name_space = ns, frame_id = frame, operation_mode = mode, interface_type = iface,
            calib_sys = calib_sys, calib_gyro = calib_gyro, calib_acc = calib_acc, calib_mag = calib_mag, mag_is_active = 1 };
        if (use.Contains('f')) s_.orientation = new DeviceImuQuaternion { w = q.w, x = q.x, y = q.y, z = q.z };
        else s_.orientation = new DeviceImuQuaternion { w = 1 };
        if (use.Contains('g')) s_.angular_velocity = new DeviceImuVector3 { x = d.x * s, y = d.y * s, z = d.z * s };
        if (use.Contains('a')) s_.linear_acceleration = ToBody(q, 0, 0, 9.80665);   // at rest it feels gravity only
        if (use.Contains('m'))
        {
            var m = ToBody(q, 0.21, 0, -0.43);   // Earth's field in gauss: north and down
            s_.orientation_covariance[0] = m.x; s_.orientation_covariance[1] = m.y; s_.orientation_covariance[2] = m.z;
        }
        return s_;
    }

    /// <summary>The columns an ML recording or model uses, from one sample.</summary>
    public static Dictionary<string, double> Features(DeviceImuStatus s) => new()
    {
        ["gyro_x"] = s.angular_velocity.x, ["gyro_y"] = s.angular_velocity.y, ["gyro_z"] = s.angular_velocity.z,
        ["acc_x"] = s.linear_acceleration.x, ["acc_y"] = s.linear_acceleration.y, ["acc_z"] = s.linear_acceleration.z,
        ["mag_x"] = s.orientation_covariance[0], ["mag_y"] = s.orientation_covariance[1], ["mag_z"] = s.orientation_covariance[2],
        ["ori_x"] = s.orientation.x, ["ori_y"] = s.orientation.y, ["ori_z"] = s.orientation.z, ["ori_w"] = s.orientation.w,
    };

    /// <summary>setMode takes new_status.operation_mode; setBias, setQuat and setMag calibrate.</summary>
    public string Command(DeviceImuCommand c)
    {
        switch (c.command)
        {
            case "setMode":
                var m = c.new_status?.operation_mode ?? "";
                if (!modes.ContainsKey(m)) return "error: unknown operation mode '" + m + "'";
                mode = m; return "operation mode " + m;
            case "setBias": calib_gyro = calib_acc = 3; return "gyro and acc bias calibrated";
            case "setQuat": calib_sys = 3; return "orientation calibrated";
            case "setMag": calib_mag = 3; return "magnetometer calibrated";
            default: return "error: unknown command";
        }
    }
}

static class Sensors
{
    const double Lat0 = 47.3769, Lon0 = 8.5417, R = 40, V = 1.4;   // a 40 m circle walked at 1.4 m/s

    public static DeviceGNXStatus Gnx(double t, string ns, string frame)
    {
        bool fixed_ = t >= 5;   // searches for 5 s after start
        double a = V / R * t, north = R * Math.Sin(a), east = R * Math.Cos(a);
        double heading = (Math.Atan2(-Math.Sin(a), Math.Cos(a)) * 180 / Math.PI + 360) % 360;   // of the velocity
        double ortho = 408 + 1.5 * Math.Sin(2 * Math.PI * t / 90), geoid = 47.6;
        return new DeviceGNXStatus
        {
            name_space = ns, frame_id = frame, gnx_hz = 2, status = fixed_ ? "0" : "-1",
            latitude = (Lat0 + north / 111320).ToString("F7"),
            longitude = (Lon0 + east / (111320 * Math.Cos(Lat0 * Math.PI / 180))).ToString("F7"),
            time = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " UTC",
            sats = Math.Min(12, (int)(t * 1.5)).ToString(), quality = fixed_ ? "1" : "0",
            ortho_height = ortho.ToString("F2"), geoid_height = geoid.ToString("F2"), altitude = (ortho + geoid).ToString("F2"),
            speed = (fixed_ ? V : 0).ToString("F2"), angle = heading.ToString("F1"),
        };
    }

    /// <summary>A person present for 28 s of every 40 s, wandering in front of the radar.</summary>
    public static DeviceRadarStatus Radar(double t, string ns, string frame)
    {
        var s = new DeviceRadarStatus { name_space = ns, frame_id = frame };
        if (t % 40 >= 28)
        {
            s.human_status = "Nobody here"; s.heart_rate = s.breath_rate = s.body_signs = s.human_distance = "0";
            return s;
        }
        (double x, double y, double z) Pos(double u) =>
            (0.8 * Math.Sin(2 * Math.PI * u / 17), 1.5 + 0.7 * Math.Sin(2 * Math.PI * u / 13), 0.1 * Math.Sin(2 * Math.PI * u / 5));
        var p = Pos(t); var p2 = Pos(t + 0.1);
        double speed = Math.Sqrt(Math.Pow(p2.x - p.x, 2) + Math.Pow(p2.y - p.y, 2) + Math.Pow(p2.z - p.z, 2)) / 0.1;
        int activity = Math.Clamp((int)Math.Round(speed * 200), 0, 100);
        double heart = 68 + 6 * Math.Sin(2 * Math.PI * t / 30) + activity / 10.0, breath = 14 + 3 * Math.Sin(2 * Math.PI * t / 45);
        // five samples over the last 100 ms of each wave
        int Wave(double perMinute, int i) => (int)Math.Round(128 + 60 * Math.Sin(2 * Math.PI * perMinute / 60 * (t - 0.1 + 0.02 * (i + 1))));
        s.heart_rate = heart.ToString("F0"); s.breath_rate = breath.ToString("F0");
        s.pose_x = (float)p.x; s.pose_y = (float)p.y; s.pose_z = (float)p.z;
        s.human_status = speed > 0.15 ? "Someone moving" : "Someone stationary";
        s.body_signs = activity.ToString();
        s.human_distance = Math.Sqrt(p.x * p.x + p.y * p.y + p.z * p.z).ToString("F2");
        (s.heart_wave_1, s.heart_wave_2, s.heart_wave_3, s.heart_wave_4, s.heart_wave_5) = (Wave(heart, 0), Wave(heart, 1), Wave(heart, 2), Wave(heart, 3), Wave(heart, 4));
        (s.breath_wave_1, s.breath_wave_2, s.breath_wave_3, s.breath_wave_4, s.breath_wave_5) = (Wave(breath, 0), Wave(breath, 1), Wave(breath, 2), Wave(breath, 3), Wave(breath, 4));
        return s;
    }

    /// <summary>A joint swinging 1 rad each way every 6 s under a PD position controller.</summary>
    public static DeviceServoStatus Servo(double t, string ns, string frame)
    {
        double w = 2 * Math.PI / 6, pos = Math.Sin(w * t), vel = w * Math.Cos(w * t), acc = -w * w * pos;
        var s = new DeviceServoStatus { name_space = ns, frame_id = frame, joint_position = (float)pos, joint_velocity = (float)vel,
            joint_effort = (float)(0.05 * acc + 0.02 * vel), mode = 1, torque_enable = 1, pd_mode = 1, kp = 5, kd = 0.1f, ki = 0 };
        // the ADC channels sample the encoder, phase-shifted by a tenth of a turn each (12-bit)
        var f = typeof(DeviceServoStatus);
        for (int i = 0; i < 20; i++)
            f.GetField("joint_adc_" + i).SetValue(s, (float)Math.Round(2047.5 + 2047.5 * Math.Sin(pos + i * Math.PI / 10)));
        return s;
    }
}

/// <summary>This machine's figures: CPU, memory, disk, uptime, network rate, temperature, voltage.</summary>
class SystemInfo
{
    long cpuBusy, cpuAll, rx, tx; DateTime netAt = DateTime.MinValue;

    public DeviceSystemStatus Read(string ns, string frame)
    {
        var s = new DeviceSystemStatus { name_space = ns, frame_id = frame, device_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
        try
        {
            var c = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
            long all = c.Take(8).Sum(), busy = all - c[3] - c[4];
            s.device_cpu_usage_1 = (all > cpuAll ? 100.0 * (busy - cpuBusy) / (all - cpuAll) : 0).ToString("F1");
            (cpuBusy, cpuAll) = (busy, all);

            var mem = File.ReadLines("/proc/meminfo").Select(l => l.Split(':')).ToDictionary(p => p[0], p => long.Parse(p[1].Trim().Split(' ')[0]));
            s.device_memory_usage = (100.0 * (mem["MemTotal"] - mem["MemAvailable"]) / mem["MemTotal"]).ToString("F1");

            var d = new DriveInfo("/");
            s.device_disk_all = d.TotalSize.ToString(); s.device_disk_free = d.AvailableFreeSpace.ToString();
            s.device_disk_used = (d.TotalSize - d.TotalFreeSpace).ToString();

            var up = TimeSpan.FromSeconds(double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0]));
            s.device_uptime = $"{(int)up.TotalDays}d {up:hh\\:mm\\:ss}";

            // bits per second over every interface since the last reading
            long r = 0, x = 0;
            foreach (var l in File.ReadLines("/proc/net/dev").Skip(2))
            {
                var f = l.Split(':')[1].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                r += long.Parse(f[0]); x += long.Parse(f[8]);
            }
            var now = DateTime.UtcNow; double dt = (now - netAt).TotalSeconds;
            s.network_rx = (netAt == DateTime.MinValue ? 0 : (r - rx) * 8 / dt).ToString("F0");
            s.network_tx = (netAt == DateTime.MinValue ? 0 : (x - tx) * 8 / dt).ToString("F0");
            (rx, tx, netAt) = (r, x, now);
        }
        catch (Exception e) { DevLog.Add("system", "error", "reading this machine: " + e.Message); }
        s.device_cpu_temp_1 = Sensor("/sys/class/thermal", "thermal_zone*", "temp", 1000, "F1")
                              ?? Sensor("/sys/class/hwmon", "hwmon*", "temp*_input", 1000, "F1") ?? "";
        s.device_voltage = Sensor("/sys/class/hwmon", "hwmon*", "in*_input", 1000, "F2")
                           ?? Sensor("/sys/class/power_supply", "*", "voltage_now", 1e6, "F2") ?? "";
        return s;
    }

    /// <summary>The first readable, non-zero value of a sysfs sensor, scaled; null where there is none.</summary>
    static string Sensor(string root, string dirs, string files, double scale, string format)
    {
        try
        {
            foreach (var dir in Directory.GetDirectories(root, dirs).OrderBy(x => x))
                foreach (var f in Directory.GetFiles(dir, files).OrderBy(x => x))
                    if (double.TryParse(File.ReadAllText(f).Trim(), out var v) && v != 0) return (v / scale).ToString(format);
        }
        catch { }
        return null;
    }
}
