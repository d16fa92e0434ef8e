/*
 * Holds one log entry, timestamped when the object is created, and formats it as one line of time,
 * section, type and message.
 */
using System;

namespace Common
{
   public class Log
   {
      public DateTime time = DateTime.Now;
      public LogType type;
      public string section;
      public string info = "";

      public string getString()
      {
         // The time part follows the current culture's format.
         return time.ToString() + " : " + "[" + section + "] " + "[" + type.ToString() + "] " + info;
      }

      public string AsString
      {
         get
         {
            return getString();
         }
      }

   }
}
