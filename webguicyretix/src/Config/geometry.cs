using System;
using System.Text.RegularExpressions;

namespace Config
{
    public class Quaternion
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public Quaternion(double a, double b, double c, double d)
        {
            x = a;
            y = b;
            z = c;
            w = d;
        }
    }
    public class Vector3
    {
        public double x;
        public double y;
        public double z;

        public Vector3()
        {

        }

    }

    public static class Helper
    {
        /// <summary>
        /// Convert Vector3 to Quaternion
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Quaternion ToQ(Vector3 v)
        {
            // The arguments are taken in the order y, x, z as yaw, pitch, roll, so v.y is yaw, v.x
            // is pitch and v.z is roll.
            return ToQ(v.y, v.x, v.z);
        }
        

        /// <summary>
        /// Convert rotation degree angles each around x,y,z axes to a quaternion.
        /// </summary>
        /// <param name="yaw"></param>
        /// <param name="pitch"></param>
        /// <param name="roll"></param>
        /// <returns></returns>
        public static Quaternion ToQ(double yaw, double pitch, double roll)
        {
            // This factor changes degrees to radians, which is about pi/180; for example, 90
            // degrees becomes about 1.5708.
            yaw *= 0.017453299835324287;
            pitch *= 0.017453299835324287;
            roll *= 0.017453299835324287;

            // Each half angle is taken because a quaternion encodes a rotation by theta through
            // sin and cos of theta/2.
            double halfRoll = roll * 0.5f;
            // The cast to float keeps only single precision, so values round-tripped through
            // FromQ2 can drift slightly.
            double sinHalfRoll = (float)Math.Sin(halfRoll);
            double cosHalfRoll = (float)Math.Cos(halfRoll);

            double halfPitch = pitch * 0.5f;
            double sinHalfPitch = (float)Math.Sin(halfPitch);
            double cosHalfPitch = (float)Math.Cos(halfPitch);
            double halfYaw = yaw * 0.5f;
            double sinHalfYaw = (float)Math.Sin(halfYaw);
            double cosHalfYaw = (float)Math.Cos(halfYaw);

            // The constructor arguments are overwritten by the object initializer, so only the
            // values set below are kept.
            return new Quaternion(0, 0, 0, 0)
            {
                w = cosHalfYaw * cosHalfPitch * cosHalfRoll + sinHalfYaw * sinHalfPitch * sinHalfRoll,
                x = cosHalfYaw * sinHalfPitch * cosHalfRoll + sinHalfYaw * cosHalfPitch * sinHalfRoll,
                y = sinHalfYaw * cosHalfPitch * cosHalfRoll - cosHalfYaw * sinHalfPitch * sinHalfRoll,
                z = cosHalfYaw * cosHalfPitch * sinHalfRoll - sinHalfYaw * sinHalfPitch * cosHalfRoll
            };
        }



        /// <summary>
        /// Turns a quaternion back into degree angles, with x as pitch, y as yaw and z as roll;
        /// every result is passed through NormalizeAngles.
        /// </summary>
        public static Vector3 FromQ2(Quaternion q1)
        {
            double sqw = q1.w * q1.w;
            double sqx = q1.x * q1.x;
            double sqy = q1.y * q1.y;
            double sqz = q1.z * q1.z;
            // Compares against the squared length, so quaternions that are not unit length still
            // hit the pole tests at the right place.
            double unit = sqx + sqy + sqz + sqw; // if normalised is one, otherwise is correction factor
            double test = q1.x * q1.w - q1.y * q1.z;
            Vector3 v = new Vector3();

            // Near pitch +90 degrees yaw and roll cannot be told apart, so all rotation goes to
            // yaw and roll is set to zero.
            if (test > 0.4995f * unit)
            { // singularity at north pole
                v.y = 2f * Math.Atan2(q1.y, q1.x) * 57.2958;
                v.x = Math.PI / 2 * 57.2958;
                v.z = 0;
                return NormalizeAngles(v);
            }
            if (test < -0.4995f * unit)
            { // singularity at south pole
                v.y = -2f * Math.Atan2(q1.y, q1.x) * 57.2958;
                v.x = -Math.PI / 2 * 57.2958;
                v.z = 0;
                return NormalizeAngles(v);
            }
            // The components are reordered so that the standard formulas below can apply to this
            // axis layout.
            Quaternion q = new Quaternion(q1.w, q1.z, q1.x, q1.y); // Switch coordinates since this uses different conventions
            // These three results are turned from radians into degrees, as in the pole branches.
            v.y = (float)Math.Atan2(2f * q.x * q.w + 2f * q.y * q.z, 1 - 2f * (q.z * q.z + q.w * q.w)) * 57.2958;     // Yaw
            v.x = (float)Math.Asin(2f * (q.x * q.z - q.w * q.y)) * 57.2958;                             // Pitch
            v.z = (float)Math.Atan2(2f * q.x * q.y + 2f * q.z * q.w, 1 - 2f * (q.y * q.y + q.z * q.z)) * 57.2958;      // Roll
            return NormalizeAngles(v);
        }


        public static Vector3 NormalizeAngles(Vector3 angles)
        {
            angles.x = NormalizeAngle(angles.x);
            angles.y = NormalizeAngle(angles.y);
            angles.z = NormalizeAngle(angles.z);
            return angles;
        }

        /// <summary>
        /// Moves an angle into the range 0 to 360, and 360 itself stays unchanged; for example, -30
        /// becomes 330 and 725 becomes 5.
        /// </summary>
        public static double NormalizeAngle(double angle)
        {
            // The loop runs once for each full turn, so very large inputs take many steps.
            while (angle > 360)
                angle -= 360;
            while (angle < 0)
                angle += 360;
            return angle;
        }

        /// <summary>
        /// In this topic and node name can not be chosen with special characters.
        /// In this function we want to check allowed topic/Node names.
        /// </summary>
        /// <param name="topic"></param>
        /// <returns></returns>
        public static bool IsValidTopicName(string topic)
        {
            // String containing the regular expression.
            String regex = "^[A-Za-z][A-Za-z0-9]*$";

            // Input must be non-null; names longer than 30 characters are rejected before the
            // regex runs.
            if (topic.Length > 30)
            {
                return false;
            }

            // Return true if string
            // matched the ReGex
            return Regex.IsMatch(topic, regex);
        }

        /// <summary>
        /// Frame id can not be chosen with special characters.
        /// In this function we want to check allowed frame ids.
        /// </summary>
        /// <param name="frame_id"></param>
        /// <returns></returns>
        public static bool IsValidFrameId(string frame_id)
        {
            // String containing the regular expression.
            String regex = "^[A-Za-z](?:[A-Za-z0-9_]*[A-Za-z0-9])?$";

            // Allows letters, digits and underscores, starting with a letter and never ending with
            // an underscore; for example, "base_link" passes but "base_" fails.
            if (frame_id.Length > 30)
            {
                return false;
            }

            // Return true if frame id
            // matched the ReGex
            return Regex.IsMatch(frame_id, regex);
        }

        /// <summary>
        /// Pads a single digit with a leading zero, so 7 becomes "07"; a negative single digit like
        /// -5 is left as "-5".
        /// </summary>
        public static string convertdateint(int a)
        {
            string ans = a.ToString();
            if (ans.Length == 1)
                ans = "0" + ans;

            return ans;
        }

        /// <summary>
        /// Domain ID can be int, between 0 to 230.
        /// </summary>
        /// <param name="domain_id"></param>
        /// <returns></returns>
        public static bool IsValidDomainID(int domain_id)
        {
            // Both ends are inclusive, so 0 and 230 are accepted.
            if (domain_id >= 0 && domain_id <= 230)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removing the "localhost" string from url and return the host part of the url
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string RemoveLocalhostFromUrl(string url)
        {
            // Throws UriFormatException for relative or malformed input.
            var uri = new Uri(url);
            if (uri.Host == "localhost")
            {
                return "10.42.0.1";
            }
            else
            {
                return uri.Host;
            }
        }
    }
}
