/*
 * Keeps one MQTT client connected to a broker, buffers outgoing messages and routes incoming ones
 * to registered consumers by topic prefix. Initialize creates the client and wires its events.
 * Start then creates a 5-second auto-reset timer whose ticks call the subclass's ConnectAsync
 * while the client is disconnected and no attempt is in progress. On connect the service
 * subscribes to the registered topics, stops the timer, broadcasts a connected signal and starts
 * draining the queue. On disconnect it broadcasts a disconnected signal and restarts the timer
 * unless the broker refused authorization. Initialize must precede Start and Stop, because the
 * timer handler and Stop dereference _mqttClient.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;

using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using MQTTnet;
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Timers;

public abstract class BaseMqttClientService : IMqttClientService
{
	public const int MQTT_CONNECTION_ATTEMPT_DELAY_MS = 5000;
	/// <summary>
	/// Period of the reconnection timer; ticks keep coming every 5000 ms while the timer runs, so
	/// an attempt still pending after 5 s is guarded by _isConnectionAttemptInProgress.
	/// </summary>
	public const int MQTT_CONNECTION_ATTEMPT_INTERVAL_MS = 5000;
	/// <summary>
	/// Cap on buffered outgoing messages: when Publish pushes the count to 1001, the oldest message
	/// is dropped, so the newest 1000 survive a long disconnection.
	/// </summary>
	public const int MAXIMAL_MQTT_QUEUE_MESSAGE_SIZE = 1000;

	protected IClientManagerInterface _clientManagerInterface;
	protected IInterServiceSignalClient _interServiceSignalClient;
	protected readonly ILogger _logger;
	protected IMqttClient _mqttClient;
	/// <summary>
	/// Filled by Publish from any thread and drained only by ProcessMessageQueueAsync while
	/// connected, so publishing never blocks on the network.
	/// </summary>
	protected readonly ConcurrentQueue<MqttApplicationMessage> _messageQueue;
	/// <summary>
	/// Exact topic filters re-subscribed on every connect; entries added after a connect are only
	/// subscribed at the next one.
	/// </summary>
	protected readonly List<string> _messageTopics;
	/// <summary>
	/// Prefix-to-consumer routing; Add throws on a prefix already registered, so two consumers
	/// cannot share one prefix.
	/// </summary>
	protected readonly Dictionary<string, IMqttMessageConsumer> _topicPrefix2MessageConsumers;
	private System.Timers.Timer _connectionTimer;
	/// <summary>
	/// Set by the Connecting event and cleared on connect, disconnect or a thrown connect error, so
	/// overlapping timer ticks do not start parallel attempts.
	/// </summary>
	private bool _isConnectionAttemptInProgress;

	public int InitializationOrder => 2;

	public string Name => "MqttClientService";

	public BaseMqttClientService(
		ILogger logger,
		IClientManagerInterface clientManagerInterface,
		IInterServiceSignalClient interServiceSignalClient)
	{
		_logger = logger;
		_clientManagerInterface = clientManagerInterface;
		_interServiceSignalClient = interServiceSignalClient;

		_messageQueue = new ConcurrentQueue<MqttApplicationMessage>();
		_messageTopics = [];
		_topicPrefix2MessageConsumers = [];
	}

	public void Initialize()
	{
		_logger.LogDebug("MqttClientService is initialized.");

		var mqttFactory = new MqttClientFactory();
		// Every other member except IsConnected uses this field without a null check, which is why
		// Initialize must run first.
		_mqttClient = mqttFactory.CreateMqttClient();

		_mqttClient.ConnectedAsync += OnMqttClientConnectedAsync;
		_mqttClient.ConnectingAsync += OnMqttClientConnectingAsync;
		_mqttClient.DisconnectedAsync += OnMqttClientDisconnectedAsync;
		_mqttClient.ApplicationMessageReceivedAsync += OnMqttMessageReceivedAsync;
	}

	public void Start()
	{
		_logger.LogDebug("MQTTService is started.");

		// The null check makes repeated Start calls harmless; after Stop nulls the timer, Start
		// builds a fresh one.
		if (_connectionTimer == null)
		{
			_connectionTimer = new System.Timers.Timer(MQTT_CONNECTION_ATTEMPT_INTERVAL_MS);
			_connectionTimer.Elapsed += OnConnectionTimerTriggered;
			_connectionTimer.AutoReset = true;
			_connectionTimer.Enabled = true;
		}
	}

	public void Stop()
	{
		// Disposing the timer first stops new connection attempts while the collections are
		// cleared and the client disconnects.
		_connectionTimer?.Dispose();
		_connectionTimer = null;

		_topicPrefix2MessageConsumers.Clear();
		_messageTopics.Clear();
		_messageQueue.Clear();

		// Not awaited, so Stop returns before the disconnect has finished.
		DisconnectAsync();
	}

	public bool IsConnected() => _mqttClient?.IsConnected ?? false;

	public void Publish(string topic, string payload)
	{
		var message = new MqttApplicationMessageBuilder()
			.WithTopic(topic)
			.WithPayload(payload)
			.WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)
			.WithRetainFlag(false)
			.Build();

		// Messages are only queued here; the actual send happens in the drain loop, so Publish
		// works while disconnected.
		_messageQueue.Enqueue(message);

		// Dequeues from the front, i.e. the oldest messages go first: a queue at 1000 plus one
		// Publish drops exactly one old message.
		while (_messageQueue.Count > MAXIMAL_MQTT_QUEUE_MESSAGE_SIZE)
		{
			_messageQueue.TryDequeue(out _);
		}
	}

	/// <summary>
	/// Prefixes feed incoming routing while full topics feed subscriptions; duplicate topics are
	/// appended again and subscribed twice.
	/// </summary>
	public void RegisterMqttMessageConsumer(IMqttMessageConsumer mqttMessageConsumer, List<string> mqttMessageTopicPrefixes, List<string> mqttMessageTopics)
	{
		foreach (var mqttMessageTopicPrefix in mqttMessageTopicPrefixes)
		{
			_topicPrefix2MessageConsumers.Add(mqttMessageTopicPrefix, mqttMessageConsumer);
		}

		foreach (var mqttMessageTopic in mqttMessageTopics)
		{
			_messageTopics.Add(mqttMessageTopic);
		}
	}

	protected abstract Task ConnectAsync();

	private async Task DisconnectAsync()
	{
		if (_mqttClient.IsConnected)
		{
			await _mqttClient.DisconnectAsync();
			_logger.LogWarning("Disconnected from MQTT broker.");
		}
	}

	private async Task TryToSubscribeAsync(string messageTopic)
	{
		if (_mqttClient.IsConnected)
		{
			await _mqttClient.SubscribeAsync(messageTopic, MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce);
		}
	}

	private async Task ProcessMessageQueueAsync()
	{
		_logger.LogDebug("ProcessMessageQueueAsync");
		// Sends at most one message per 100 ms pass, about 10 per second. The loop ends on
		// disconnect, and the leftover messages wait for the loop that the next Connected event
		// starts.
		while (_mqttClient.IsConnected)
		{
			if (_messageQueue.TryDequeue(out var message))
			{
				var result = await _mqttClient.PublishAsync(message);

				_logger.LogDebug("Published message to topic '" + message.Topic + "'.");
			}
			await Task.Delay(TimeSpan.FromMilliseconds(100));
		}
	}

	private void OnConnectionTimerTriggered(object source, ElapsedEventArgs e)
	{
		_logger.LogDebug("OnConnectionTimerTriggered.");

		// Not awaited; TryToConnectToMqqtBrokerAsync catches its own exceptions, so the timer
		// thread is not affected.
		TryToConnectToMqqtBrokerAsync();
	}

	private async Task TryToConnectToMqqtBrokerAsync()
	{
		try
		{
			// A timer tick that arrives while connected, or while a previous ConnectAsync is still
			// pending, does nothing.
			if (!_mqttClient.IsConnected && !_isConnectionAttemptInProgress)
			{
				await ConnectAsync();
			}
		}
		catch (Exception ex)
		{
			_logger.LogError("Error during trying to connect to MQTT Broker, error :" + ex.Message);
			// Clears the flag the Connecting event may have set, so the next tick can retry after
			// a failed attempt.
			_isConnectionAttemptInProgress = false;
		}
	}

	private async Task OnMqttClientConnectedAsync(MqttClientConnectedEventArgs args)
	{
		_logger.LogInformation("Connected to MQTT broker.");

		_isConnectionAttemptInProgress = false;

		// Re-subscribes on every connect, because the topic list outlives reconnections.
		foreach (string messageTopic in _messageTopics)
		{
			await TryToSubscribeAsync(messageTopic);
		}

		// The timer stays stopped while connected; only the Disconnected handler restarts it.
		_connectionTimer?.Stop();

		var mqttConnectionStateUpdatedInterServiceSignal = new MqttConnectionStateUpdatedInterServiceSignal { IsConnected = true };
		var mqttConnectionStateUpdatedSignalMessage = new Communication.Data.InterServiceSignals.InterServiceSignalMessage
		{
			Id = mqttConnectionStateUpdatedInterServiceSignal.GetId(),
			Payload = JsonSerializer.Serialize(mqttConnectionStateUpdatedInterServiceSignal),
			AssociatedClientId = LaunchSettingService.GetClientId()
		};

		_interServiceSignalClient.SendToAll(mqttConnectionStateUpdatedSignalMessage);

		// Started without await so this event handler returns while the loop keeps draining for
		// the life of the connection.
		ProcessMessageQueueAsync();
	}

	private async Task OnMqttClientConnectingAsync(MqttClientConnectingEventArgs args)
	{
		_logger.LogInformation("Connecting to MQTT broker.");
		_isConnectionAttemptInProgress = true;
		await Task.CompletedTask;
	}

	private Task OnMqttClientDisconnectedAsync(MqttClientDisconnectedEventArgs args)
	{
		_logger.LogWarning($"Disconnected from MQTT broker. Reason {args.Reason} connect {args.ConnectResult}");
		_isConnectionAttemptInProgress = false;

		// After a NotAuthorized disconnect no further attempts happen: the stopped timer is not
		// restarted, and Start skips an existing timer, so only Stop followed by Start re-arms it.
		if (args.Reason != MqttClientDisconnectReason.NotAuthorized)
		{
			// start a new try to connect to broker
			_connectionTimer?.Start();
		}

		var mqttConnectionStateUpdatedInterServiceSignal = new MqttConnectionStateUpdatedInterServiceSignal { IsConnected = false };
		var mqttConnectionStateUpdatedSignalMessage = new Communication.Data.InterServiceSignals.InterServiceSignalMessage
		{
			Id = mqttConnectionStateUpdatedInterServiceSignal.GetId(),
			Payload = JsonSerializer.Serialize(mqttConnectionStateUpdatedInterServiceSignal),
			AssociatedClientId = LaunchSettingService.GetClientId()
		};

		_interServiceSignalClient.SendToAll(mqttConnectionStateUpdatedSignalMessage);

		return Task.CompletedTask;
	}

	private Task OnMqttMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs args)
	{
		// Fire-and-forget so the client's receive event returns at once; errors are logged inside
		// HandleReceivedMessageAsync.
		HandleReceivedMessageAsync(args);

		return Task.CompletedTask;
	}

	private async Task HandleReceivedMessageAsync(MqttApplicationMessageReceivedEventArgs args)
    {
        try
        {
            _logger.LogDebug("New message received using topic {Topic} length {Length}", args.ApplicationMessage.Topic,
                args.ApplicationMessage.Payload.Length);
            // Takes the first prefix in dictionary enumeration order that the topic starts with;
            // with overlapping prefixes such as "a/" and "a/b/", the winner depends on that order,
            // not on the longest match.
            var topicExEntry = _topicPrefix2MessageConsumers.FirstOrDefault(x => args.ApplicationMessage.Topic.StartsWith(x.Key));
            // A default KeyValuePair (null key and value) signals no match, and such messages are
            // dropped without a log entry.
            if (!topicExEntry.Equals(default(KeyValuePair<string, IMqttMessageConsumer>)))
            {
                var message = System.Text.Encoding.UTF8.GetString(args.ApplicationMessage.Payload);
                // The consumer receives the matched prefix rather than the full topic and
                // dispatches on it.
                topicExEntry.Value.HandleMqttMessage(topicExEntry.Key, message);
            }
		}
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while handling MQTT message");
        }
    }
}
