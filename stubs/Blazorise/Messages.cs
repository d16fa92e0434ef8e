// Stands in for the Blazorise library: dialogs asked for from C# and the services pages inject.
using Microsoft.Extensions.DependencyInjection;

namespace Blazorise;

public interface IMessageService
{
    /// <summary>Shows the question with OK and Cancel; true when the user pressed OK.</summary>
    Task<bool> Confirm(string message, string title = null);

    /// <summary>Shows the message with OK; completes when the user closed it.</summary>
    Task Info(string message, string title = null);
}

/// <summary>Pages inject it but call none of its members, so it has none.</summary>
public interface INotificationService { }

/// <summary>Queues the dialogs; the <see cref="MessageProvider"/> shows the first one.</summary>
sealed class MessageService : IMessageService, INotificationService
{
    internal sealed record Request(string Message, string Title, bool IsConfirm)
    {
        public TaskCompletionSource<bool> Answer { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    readonly Queue<Request> queue = new();
    internal event Action Changed;
    internal Request Current => queue.TryPeek(out var r) ? r : null;

    public Task<bool> Confirm(string message, string title = null) => Ask(new(message, title, true));

    public Task Info(string message, string title = null) => Ask(new(message, title, false));

    Task<bool> Ask(Request r)
    {
        queue.Enqueue(r);
        Changed?.Invoke();
        return r.Answer.Task;
    }

    internal void Answer(bool ok)
    {
        if (!queue.TryDequeue(out var r))
            return;
        Changed?.Invoke();
        r.Answer.SetResult(ok);
    }
}

public static class BlazoriseServiceCollectionExtensions
{
    /// <summary>Registers IMessageService and INotificationService, one instance shared with the MessageProvider.</summary>
    public static IServiceCollection AddBlazorise(this IServiceCollection services) => services
        .AddScoped<MessageService>()
        .AddScoped<IMessageService>(s => s.GetRequiredService<MessageService>())
        .AddScoped<INotificationService>(s => s.GetRequiredService<MessageService>());
}
