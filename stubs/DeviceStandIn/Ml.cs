// Stands in for the device: its ML service. It records the simulated IMU under a name, trains a
// small model on a recording (each selected column's mean and spread; a sample's score is its
// root-mean-square z-score, and the threshold is the training scores' (1 - contamination)
// quantile), and runs a deployed model on the live IMU stream.
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace DeviceStandIn;

/// <summary>
/// Outside code drives it through three calls. Command changes state at once and turns any "error:
/// " result into the error and status fields. Sample feeds each IMU reading to the recording and
/// the deployed model. Step, called on a timer, adds 10 points to training progress, so a run needs
/// ten calls before its model, already computed when training started, is stored; a stopped run
/// discards it. A deployment judges samples only after the next Step, and Status reports
/// deploying_finished to one caller only before clearing it. The anomaly flag is set when the share
/// of flagged verdicts among the last 20 at most is above zero and at least the filter threshold.
/// </summary>
class Ml
{
    class Recording { public List<string> Columns; public List<Dictionary<string, double>> Rows = new(); }
    class Model { public string Type, UseCase, Dataset; public string[] Features; public double[] Mean, Sd; public double Threshold; }

    static readonly string[] topics = { "gyro", "acc", "mag", "ori" };
    readonly Dictionary<string, Recording> recordings = new();
    readonly Dictionary<string, Model> models = new();
    string status = "Ready", error = "", recordingName, deployed, trainName;
    List<string> usedTopics = new();
    bool trainingFinished, deployStarting, deployFinishedOnce, anomaly;
    int trainProgress = -1;
    Model trainResult;
    double filter;
    readonly Queue<bool> window = new();   // the deployed model's verdicts over the last second

    public bool Active => recordingName != null || trainProgress >= 0 || deployed != null;

    public DeviceMLStatus Status()
    {
        var s = new DeviceMLStatus { status = status, error = error, training_finished = trainingFinished,
            deploying_finished = deployFinishedOnce, model_background = deployed ?? "", anomaly_detected = anomaly };
        deployFinishedOnce = false;
        s.available_recordings.AddRange(recordings.Keys);
        s.available_models.AddRange(models.Keys);
        // "Anomaly Detection" models go with the anomaly-data list, the others (pattern detection) with clean data
        foreach (var m in models)
            (m.Value.UseCase.Contains("Anomaly", StringComparison.OrdinalIgnoreCase) ? s.anomaly_data_models : s.clean_data_models).Add(m.Key);
        s.used_recording_topics.AddRange(usedTopics);
        return s;
    }

    /// <summary>Handles a command and returns what to log; errors start with "error: ".</summary>
    public string Command(DeviceMLCommand c)
    {
        trainingFinished = false;   // reports the run that just finished, until the next command
        error = "";
        string r = Run(c);
        if (r.StartsWith("error: ")) { error = r[7..]; status = "Error: " + error; }
        return r;
    }

    string Run(DeviceMLCommand c)
    {
        switch (c.command)
        {
            case "page_infos":
                return $"{recordings.Count} recordings; {models.Count} models";
            case "start recording":
                if (recordingName != null) return "error: already recording '" + recordingName + "'";
                if (string.IsNullOrWhiteSpace(c.recording_name)) return "error: a recording needs a name";
                var t = c.recording_topics ?? new Dictionary<string, bool>();
                var cols = topics.Where(k => t.GetValueOrDefault(k)).ToList();
                // none of the four ticked: the sensor mode decides (mpu: gyro and acc; ahrs: all four)
                if (cols.Count == 0) cols = t.GetValueOrDefault("ahrs") ? topics.ToList() : new List<string> { "gyro", "acc" };
                recordingName = c.recording_name.Trim();
                recordings[recordingName] = new Recording { Columns = cols };
                status = $"Recording '{recordingName}' ({string.Join(" ", cols)})... 0 samples";
                return status;
            case "stop recording":
                if (recordingName == null) return "error: no recording is running";
                var rec = recordings[recordingName];
                status = $"Recording '{recordingName}' saved: {rec.Rows.Count} samples of {string.Join(" ", rec.Columns)}";
                recordingName = null;
                return status;
            case "get dataset info":
                if (c.dataset_name == null || !recordings.TryGetValue(c.dataset_name, out var ds)) return "error: no recording '" + c.dataset_name + "'";
                usedTopics = ds.Columns.ToList();
                status = $"Dataset '{c.dataset_name}': {ds.Rows.Count} samples of {string.Join(" ", ds.Columns)}";
                return status;
            case "start training":
                return StartTraining(c);
            case "stop training":
                if (trainProgress < 0) return "error: no training is running";
                status = $"Training '{trainName}' stopped at {trainProgress}%";
                trainProgress = -1; trainResult = null;
                return status;
            case "start deploy":
                if (c.deploy_model == null || !models.ContainsKey(c.deploy_model)) return "error: no model '" + c.deploy_model + "'";
                if (c.filter_threshold < 0 || c.filter_threshold > 1) return "error: the filter threshold must be between 0 and 1";
                (deployed, filter, deployStarting, anomaly) = (c.deploy_model, c.filter_threshold, true, false);
                window.Clear();
                status = $"Deploying '{deployed}'...";
                return status + " filter threshold " + filter;
            case "stop deploy":
                if (deployed == null) return "error: no model is deployed";
                status = $"Model '{deployed}' stopped";
                (deployed, deployStarting, anomaly) = (null, false, false);
                return status;
            case "delete models":
            case "delete recordings":
                bool isModels = c.command == "delete models";
                var gone = new List<string>();
                foreach (var n in c.to_delete ?? new List<string>())
                {
                    if (isModels ? !models.Remove(n) : !recordings.Remove(n)) continue;
                    gone.Add(n);
                    if (isModels && n == deployed) (deployed, deployStarting, anomaly) = (null, false, false);
                    if (!isModels && n == recordingName) recordingName = null;
                }
                var missing = (c.to_delete ?? new List<string>()).Except(gone).ToList();
                string deleted = $"deleted {(isModels ? "models" : "recordings")}: {string.Join(" ", gone)}";
                if (missing.Count > 0) return $"error: {deleted}; not found: {string.Join(" ", missing)}";
                status = char.ToUpper(deleted[0]) + deleted[1..];
                return status;
            default:
                return "error: unknown command '" + c.command + "'";
        }
    }

    string StartTraining(DeviceMLCommand c)
    {
        if (trainProgress >= 0) return "error: already training '" + trainName + "'";
        if (string.IsNullOrWhiteSpace(c.model_name)) return "error: a model needs a name";
        if (c.recording_name == null || !recordings.TryGetValue(c.recording_name, out var rec)) return "error: no recording '" + c.recording_name + "'";
        if (rec.Rows.Count < 2) return $"error: recording '{c.recording_name}' has {rec.Rows.Count} samples; at least 2 are needed";
        if (c.contanimation_value < 0 || c.contanimation_value >= 1) return "error: the contamination must be at least 0 and below 1";
        var sel = c.train_data_selection;
        bool On(string k) => sel == null || sel.GetValueOrDefault(k, true);
        var features = rec.Columns.Where(On)
            .SelectMany(g => (g == "ori" ? "xyzw" : "xyz").Select(a => g + "_" + a)).Where(On).ToArray();
        if (features.Length == 0) return "error: no column of the recording is selected";

        var x = rec.Rows.Select(r => features.Select(f => r[f]).ToArray()).ToList();
        var m = new Model { Type = c.model_type ?? "", UseCase = c.use_case ?? "", Dataset = c.recording_name, Features = features };
        m.Mean = features.Select((_, i) => x.Average(r => r[i])).ToArray();
        m.Sd = features.Select((_, i) => Math.Max(1e-3, Math.Sqrt(x.Average(r => Math.Pow(r[i] - m.Mean[i], 2))))).ToArray();
        var scores = x.Select(r => Score(m, r)).OrderBy(v => v).ToList();
        m.Threshold = scores[Math.Clamp((int)Math.Ceiling((1 - c.contanimation_value) * scores.Count) - 1, 0, scores.Count - 1)];
        (trainName, trainResult, trainProgress) = (c.model_name.Trim(), m, 0);
        status = $"Training '{trainName}' ({m.Type} for {m.UseCase} on '{m.Dataset}')... 0%";
        return status + $" contamination {c.contanimation_value}; {features.Length} columns";
    }

    static double Score(Model m, double[] r) => Math.Sqrt(r.Select((v, i) => Math.Pow((v - m.Mean[i]) / m.Sd[i], 2)).Average());

    /// <summary>Each IMU sample: recorded while recording, judged by the deployed model while deployed.</summary>
    public void Sample(DeviceImuStatus s)
    {
        if (recordingName == null && deployed == null) return;
        var f = Imu.Features(s);
        if (recordingName != null)
        {
            var rec = recordings[recordingName];
            rec.Rows.Add(rec.Columns.SelectMany(g => (g == "ori" ? "xyzw" : "xyz").Select(a => g + "_" + a)).ToDictionary(k => k, k => f[k]));
            status = $"Recording '{recordingName}' ({string.Join(" ", rec.Columns)})... {rec.Rows.Count} samples";
        }
        if (deployed != null && !deployStarting)
        {
            var m = models[deployed];
            window.Enqueue(Score(m, m.Features.Select(k => f[k]).ToArray()) > m.Threshold);
            if (window.Count > 20) window.Dequeue();
            double share = window.Count(v => v) / (double)window.Count;
            anomaly = share > 0 && share >= filter;
            status = $"Model '{deployed}' running: {(anomaly ? "anomaly" : "normal")} ({share:P0} of the last second above its threshold)";
        }
    }

    /// <summary>Every quarter second: training goes on by 10 %, a starting deployment is up.</summary>
    public void Step()
    {
        if (trainProgress >= 0)
        {
            trainProgress += 10;
            status = $"Training '{trainName}' ({trainResult.Type})... {trainProgress}%";
            if (trainProgress >= 100)
            {
                models[trainName] = trainResult;
                status = $"Training finished: model '{trainName}' ({trainResult.Features.Length} columns; threshold {trainResult.Threshold:F2})";
                DevLog.Add("ml", "info", status);
                (trainProgress, trainResult, trainingFinished) = (-1, null, true);
            }
        }
        if (deployStarting)
        {
            (deployStarting, deployFinishedOnce) = (false, true);
            status = $"Model '{deployed}' deployed (filter threshold {filter})";
            DevLog.Add("ml", "info", status);
        }
    }
}
