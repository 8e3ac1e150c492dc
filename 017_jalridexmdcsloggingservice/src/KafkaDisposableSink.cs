using System.Text;
using Confluent.Kafka;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Json;
using Serilog.Sinks.PeriodicBatching;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Sends each batch of log events to Kafka: an event goes to the topic the decider picks, else to the
/// fixed topic, keyed by the messageKey property, as JSON unless a formatter is given. Disposing flushes
/// and closes the producer, so a dropped tenant logger leaves no producer behind.
/// </summary>
internal sealed class KafkaDisposableSink : IBatchedLogEventSink, IDisposable
{
    private static readonly TimeSpan FlushTimeout = TimeSpan.FromSeconds(10);
    private readonly IProducer<string, byte[]> _producer;
    private readonly string? _topic;
    private readonly Func<LogEvent, string?>? _topicDecider;
    private readonly ITextFormatter _formatter;
    private readonly string? _messageKey;

    public KafkaDisposableSink(ProducerConfig producerConfig, string? topic, Func<LogEvent, string?>? topicDecider,
        ITextFormatter? formatter, string? messageKey,
        Action<IProducer<string, byte[]>, Error>? errorHandler,
        Action<IProducer<string, byte[]>, LogMessage>? internalLogHandler)
    {
        var builder = new ProducerBuilder<string, byte[]>(producerConfig);
        if (errorHandler is not null)
            builder.SetErrorHandler(errorHandler);
        if (internalLogHandler is not null)
            builder.SetLogHandler(internalLogHandler);

        _producer = builder.Build();
        _topic = topic;
        _topicDecider = topicDecider;
        _formatter = formatter ?? new JsonFormatter(renderMessage: true);
        _messageKey = messageKey;
    }

    public Task EmitBatchAsync(IEnumerable<LogEvent> batch) =>
        Task.WhenAll(batch.Select(logEvent => _producer.ProduceAsync(_topicDecider?.Invoke(logEvent) ?? _topic,
            new Message<string, byte[]> { Key = GetKey(logEvent), Value = Format(logEvent) })));

    public Task OnEmptyBatchAsync() => Task.CompletedTask;

    private string GetKey(LogEvent logEvent) =>
        _messageKey is not null && logEvent.Properties.TryGetValue(_messageKey, out var value)
            ? value is ScalarValue { Value: { } scalar } ? Convert.ToString(scalar, System.Globalization.CultureInfo.InvariantCulture)! : value.ToString()
            : string.Empty;

    private byte[] Format(LogEvent logEvent)
    {
        using var writer = new StringWriter();
        _formatter.Format(logEvent, writer);
        return Encoding.UTF8.GetBytes(writer.ToString());
    }

    public void Dispose()
    {
        _producer.Flush(FlushTimeout);
        _producer.Dispose();
    }
}
