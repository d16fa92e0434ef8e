/*
 * Declares enums for three device kinds and two host environments.
 */
using Common;

namespace Common
{
    public  enum OliveDevices
    {
        IMU, Camera, Servo
    }

    public enum EnvMode
    {
        Windows = 0, Linux = 1
    }
    
}
