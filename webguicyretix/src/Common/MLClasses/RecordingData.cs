using System.Collections.Generic;

namespace Common.MLClasses
{
    /// <summary>
    /// Recording data which is required to start a new session.
    /// </summary>
    public class RecordingData
    {
        public RecordingData()
        {
        }

        /// <summary>
        /// Chosen topics which will be saved.
        /// </summary>
        public Dictionary<string, bool> Topics { get; set; }

        /// <summary>
        /// Name of the recording.
        /// </summary>
        public string RecordingName { get; set; }
    }

}
