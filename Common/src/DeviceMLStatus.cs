/*
 * Two protobuf messages: a status report that carries lists of recording and model names, and a
 * command that carries names, selection maps and numeric parameters. Tag numbers are not in
 * declaration order, so the attribute numbers decide which field is which on the wire, and these
 * numbers must stay fixed for both sides to agree.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Common
{
    [ProtoContract]
    public class DeviceMLStatus
    {
        [ProtoMember(1)]
        public string status;
        [ProtoMember(2)]
        public string error;
        [ProtoMember(7)]
        public bool training_finished = false;
        [ProtoMember(9)]
        public bool deploying_finished = false;
        [ProtoMember(10)]
        public string model_background;
        [ProtoMember(11)]
        public bool anomaly_detected;
        /// <summary>
        /// A get-only property with an initializer, so protobuf-net fills this existing list on
        /// deserialization instead of assigning a new one.
        /// </summary>
        [ProtoMember(3)]
        public List<string> available_recordings { get; } = new List<string>();

        [ProtoMember(4)]
        public List<string> available_models = new List<string>();
        [ProtoMember(5)]
        public List<string> anomaly_data_models = new List<string>();
        [ProtoMember(6)]
        public List<string> clean_data_models = new List<string>();
        [ProtoMember(8)]
        public List<string> used_recording_topics = new List<string>();
    }

    [ProtoContract]
    public class DeviceMLCommand
    {
        [ProtoMember(1)]
        public string command;
        [ProtoMember(2)]
        public string recording_name;
        [ProtoMember(3)]
        public string model_name;
        [ProtoMember(4)]
        public string model_type;
        [ProtoMember(5)]
        public string data;
        [ProtoMember(6)]
        public string deploy_model;
        /// <summary>
        /// Has no initializer, so it stays null until the sender sets it, unlike the to_delete list
        /// below.
        /// </summary>
        [ProtoMember(7)]
        public Dictionary<string, bool> recording_topics { get; set; }
        [ProtoMember(8)]
        public string dataset_name;
        [ProtoMember(9)]
        public double contanimation_value;
        [ProtoMember(10)]
        public Dictionary<string, bool> train_data_selection { get; set; }
        [ProtoMember(11)]
        public string use_case;
        /// <summary>
        /// Starts as an empty list, so code can add names without a null check.
        /// </summary>
        [ProtoMember(12)]
        public List<string> to_delete = new List<string>();
        [ProtoMember(13)]
        public double filter_threshold;
    }
}
