// Stands in for the Blazorise library: charts kept in C# and drawn by Chart.js through
// wwwroot/blazorise.js (the page loads Chart.js 4, which defines the global Chart).
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Blazorise.Charts;

public static class ChartColor
{
    public static string FromRgba(byte red, byte green, byte blue, float alpha) =>
        string.Create(CultureInfo.InvariantCulture, $"rgba({red}, {green}, {blue}, {alpha})");
}

public class ChartData<T>
{
    public List<object> Labels { get; set; } = [];
    public List<ChartDataset<T>> Datasets { get; set; } = [];
}

public class ChartDataset<T>
{
    public string Label { get; set; }
    public List<T> Data { get; set; } = [];

    /// <summary>One colour string, or a list of them (one per point).</summary>
    public object BackgroundColor { get; set; }
    public object BorderColor { get; set; }
    public int? BorderWidth { get; set; }
}

public class LineChartDataset<T> : ChartDataset<T>
{
    public bool? Fill { get; set; }
    public float? PointRadius { get; set; }
    public float? Tension { get; set; }
    public List<int> BorderDash { get; set; }
}

public class RadarChartDataset<T> : ChartDataset<T> { }

public class ChartOptions
{
    public bool? Responsive { get; set; }
    public bool? MaintainAspectRatio { get; set; }
    public ChartAnimation Animation { get; set; }
    public ChartScales Scales { get; set; }
}

public class LineChartOptions : ChartOptions { }
public class RadarChartOptions : ChartOptions { }

public class ChartAnimation
{
    /// <summary>Milliseconds; 0 draws each update at once.</summary>
    public int? Duration { get; set; }
}

public class ChartScales
{
    public ChartAxis X { get; set; }
    public ChartAxis Y { get; set; }
}

public class ChartAxis
{
    public ChartScaleTitle Title { get; set; }
    public ChartAxisTicks Ticks { get; set; }
    public double? Max { get; set; }
    public bool? BeginAtZero { get; set; }
}

/// <summary>Tick settings; none is set by the GUI, so Chart.js's defaults apply.</summary>
public class ChartAxisTicks { }

public class ChartScaleTitle
{
    public bool? Display { get; set; }
    public string Text { get; set; }
}

/// <summary>
/// A chart on a canvas. Labels and data are kept here; Update sends the whole configuration to
/// the script, which creates or updates the Chart.js chart.
/// </summary>
public abstract class BaseChart<TItem> : BaseComponent, IAsyncDisposable
{
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    [Inject] IJSRuntime JS { get; set; }
    ElementReference canvas;
    readonly ChartData<TItem> data = new();
    ChartOptions options;

    protected abstract string Type { get; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenElement(b, "canvas");
        b.AddElementReferenceCapture(5, r => canvas = r);
        b.CloseElement();
    }

    public Task Clear()
    {
        data.Labels.Clear();
        data.Datasets.Clear();
        return Update();
    }

    public Task SetOptions(ChartOptions chartOptions)
    {
        options = chartOptions;
        return Task.CompletedTask;
    }

    public Task AddLabels(params object[] labels)
    {
        data.Labels.AddRange(labels);
        return Task.CompletedTask;
    }

    public Task AddData(int dataSetIndex, params TItem[] values)
    {
        (data.Datasets[dataSetIndex].Data ??= []).AddRange(values);
        return Task.CompletedTask;
    }

    public async Task AddLabelsDatasetsAndUpdate(IEnumerable<object> labels, params ChartDataset<TItem>[] datasets)
    {
        data.Labels.AddRange(labels);
        data.Datasets.AddRange(datasets);
        await Update();
    }

    /// <summary>Drops the oldest label.</summary>
    public Task ShiftLabel()
    {
        if (data.Labels.Count > 0)
            data.Labels.RemoveAt(0);
        return Task.CompletedTask;
    }

    /// <summary>Drops the oldest value of a dataset.</summary>
    public Task ShiftData(int dataSetIndex)
    {
        var values = data.Datasets[dataSetIndex].Data;
        if (values?.Count > 0)
            values.RemoveAt(0);
        return Task.CompletedTask;
    }

    /// <summary>Draws the chart as it now stands (after the canvas has been rendered).</summary>
    public async Task Update()
    {
        if (canvas.Id == null)
            return;
        var config = JsonSerializer.Serialize(new
        {
            type = Type,
            data = new { labels = data.Labels, datasets = data.Datasets.Cast<object>() },
            options = (object)options ?? new { },
        }, Json);
        await JS.InvokeVoidAsync("blazorise.chart.update", canvas, config);
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (canvas.Id != null)
                await JS.InvokeVoidAsync("blazorise.chart.destroy", canvas);
        }
        catch (Exception e) when (e is JSException or JSDisconnectedException) { }
    }
}

public class LineChart<TItem> : BaseChart<TItem>
{
    protected override string Type => "line";
}

public class RadarChart<TItem> : BaseChart<TItem>
{
    protected override string Type => "radar";
}
