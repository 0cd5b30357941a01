/*
 * Carries inter-service signals as UTF-8 JSON over a RabbitMQ broker configured from
 * LaunchSettingService. The base class timer calls TryToConnectAsync whenever IsConnected is
 * false. Each attempt opens a connection and then a receiver channel and a sender channel on it.
 * Without a client id the instance is generic: it consumes from its own broker-named queue bound
 * to a per-environment fanout exchange. With a client id it consumes from a durable queue named
 * after that id and can publish broadcasts. Every received message is passed to the base class
 * handler dispatch.
 */
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Microsoft.Extensions.Logging;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;

namespace Allanor.WaveManager.Communication.Services.InterServices.AwsInterServices;
public class RabbitMQInterServiceSignalClient : BaseInterServiceSignalClient
{
    /// <summary>
    /// Only the suffix of the exchange name. GetBroadcastExchangeName prefixes it with the
    /// environment, so an environment E gives E_WMAAS_EVENT_EXCHANGE and separate environments on
    /// one broker do not share broadcasts.
    /// </summary>
    public const string BROADCAST_EXCHANGE_NAME = "WMAAS_EVENT_EXCHANGE";
    private readonly string _rabbitMQClientId;
    private readonly string _rabbitMQHostname;
    private readonly int _rabbitMQPort;
    private readonly string _rabbitMQUsername;
    private readonly string _rabbitMQPassword;
    private readonly bool _rabbitMQSslEnabled;
    private IConnection _connection;
    private IModel _senderChannel;
    private IModel _receiverChannel;
    private string _receiverQueueName = string.Empty;
    // Service is generic when no client id is associated to it: it then listens on the broadcast exchange
    // Else, the service listen on a particular queue
    private bool _isGeneric = true;

    private Dictionary<string, List<Action<string, string>>> _operationalSignalId2OperationalHandlers = [];

    public RabbitMQInterServiceSignalClient(ILogger<RabbitMQInterServiceSignalClient> logger) : base(logger)
    {
        _rabbitMQClientId = LaunchSettingService.GetRabbitMQClientId();
        _rabbitMQHostname = LaunchSettingService.GetRabbitMQHostname();
        _rabbitMQPort = LaunchSettingService.GetRabbitMQPort();
        _rabbitMQUsername = LaunchSettingService.GetRabbitMQUsername();
        _rabbitMQPassword = LaunchSettingService.GetRabbitMQPassword();
        _rabbitMQSslEnabled = LaunchSettingService.GetRabbitMQSslEnabled();
        // The client id doubles as the receiver queue name, so Send(message, id) reaches this
        // client through the default exchange. A null id becomes empty here, and the next line
        // then marks the client generic.
        _receiverQueueName = _rabbitMQClientId ?? string.Empty;
        _isGeneric = string.IsNullOrEmpty(_rabbitMQClientId);
    }

    public void StartReceiverConnection()
    {
        _receiverChannel = _connection.CreateModel();
        if (_isGeneric)
        {
            _receiverChannel.ExchangeDeclare(GetBroadcastExchangeName(), ExchangeType.Fanout);
            // QueueDeclare with no arguments makes the broker create a server-named, exclusive,
            // auto-delete queue. Each generic instance therefore gets its own copy of every
            // broadcast.
            _receiverQueueName = _receiverChannel.QueueDeclare().QueueName;
            _receiverChannel.QueueBind(_receiverQueueName, GetBroadcastExchangeName(), string.Empty);
        }
        else
        {
            // The queue is durable, non-exclusive and not auto-deleted, so it outlives this
            // connection and messages addressed to the client id while it is offline stay queued.
            _receiverChannel.QueueDeclare(queue: _receiverQueueName,
                                        durable: true,
                                        exclusive: false,
                                        autoDelete: false,
                                        arguments: null);
        }

        var consumer = new EventingBasicConsumer(_receiverChannel);
        consumer.Received += (model, ea) =>
        {
            var body = ea.Body.ToArray();
            var message = Encoding.UTF8.GetString(body);
            HandleReceivedMessgae(message);
        };
        // With autoAck each delivery counts as acknowledged as soon as it is handed over, so a
        // message whose handler throws is not redelivered.
        _receiverChannel.BasicConsume(queue: _receiverQueueName, autoAck: true,consumer: consumer);
        _logger.LogDebug(" [*] Waiting for messages.");
    }


    public void StartSenderConnection()
    {
        this._senderChannel = this._connection.CreateModel();
        // Non-generic clients declare the exchange here because their receiver channel never does.
        // Redeclaring it with identical settings is accepted by the broker.
        if (!_isGeneric)
        {
            _senderChannel.ExchangeDeclare(GetBroadcastExchangeName(), ExchangeType.Fanout);
        }
    }

    protected override bool IsConnected()
    {
        return _connection?.IsOpen ?? false;
    }

    protected override Task TryToConnectAsync()
    {
        try
        {
            _logger.LogDebug("Try To Connect To Rabbit MQ Broker");
            var factory = new ConnectionFactory
            {
                HostName = this._rabbitMQHostname,
                UserName = this._rabbitMQUsername,
                Password = this._rabbitMQPassword,
                Port = this._rabbitMQPort,
                Ssl = new SslOption
                {
                    Enabled = this._rabbitMQSslEnabled,
                    ServerName = this._rabbitMQHostname
                },
                AutomaticRecoveryEnabled = true,
            };

            // Each attempt builds a new connection and channels; the previous connection, if any,
            // is disposed first so it stops recovering.
            _connection?.Dispose();
            _connection = factory.CreateConnection();
            _connection.ConnectionShutdown += this.OnConnectionShutdown;
            _connection.CallbackException += this.OnCallbackException;
            _connection.ConnectionBlocked += this.OnConnectionBlocked;

            StartReceiverConnection();
            StartSenderConnection();
            // The flag is set only after both channels start. The first successful attempt
            // therefore stays silent, and every later success raises the reconnection event.
            if (_isClientAlreadyConnected)
                HandleInterServiceSignalClientReconnection();
            _isClientAlreadyConnected = true;
        }
        catch (Exception ex)
        {
            _logger.LogError("Error during connecting to the RabbitMQ broker, error " + ex.Message);
            // A connection that opened before a channel step failed is dropped too, so IsConnected
            // reports false and the timer retries.
            _connection?.Dispose();
            _connection = null;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Send signal to all client
    /// </summary>
    /// <param name="signalMessage"></param>
    public override void SendToAll(InterServiceSignalMessage signalMessage)
    {
        var jsonString = System.Text.Json.JsonSerializer.Serialize(signalMessage);
        var body = Encoding.UTF8.GetBytes(jsonString);
        // For broadcast message, we do not set a routing key
        if (_senderChannel is not null)
        {
            // A fanout exchange ignores the routing key and copies the message to every bound
            // queue, which here means each generic client's queue.
            _senderChannel.BasicPublish(exchange: GetBroadcastExchangeName(), routingKey: "", basicProperties: null, body: body);
            _logger.LogDebug(" [x] Broadcast message sent " + jsonString);
        }
    }

    public override void Send(InterServiceSignalMessage signalMessage, string sendTo)
    {
        var jsonString = System.Text.Json.JsonSerializer.Serialize(signalMessage);
        var body = Encoding.UTF8.GetBytes(jsonString);
        // While no sender channel exists, for example before the first successful connection, the
        // message is dropped without any log.
        if (_senderChannel is not null)
        {
            // The default exchange routes by queue name, so sendTo must be the target's client id.
            _senderChannel.BasicPublish(exchange: "", routingKey: sendTo, basicProperties: null, body: body);
            _logger.LogDebug(" [x] Message sent " + jsonString);
        }
    }

    private string GetBroadcastExchangeName()
    {
        return $"{LaunchSettingService.GetEnvironment()}_{BROADCAST_EXCHANGE_NAME}";
    }

    private void OnConnectionShutdown(object? sender, ShutdownEventArgs e)
    {
        _logger.LogDebug("RabbitMQ connexion closed : " + e.ReplyText);
    }

    private void OnCallbackException(object? sender, CallbackExceptionEventArgs e)
    {
        _logger.LogDebug(" RabbitMQ exception : " + e.Exception.Message);
    }

    private void OnConnectionBlocked(object? sender, ConnectionBlockedEventArgs e)
    {
        _logger.LogDebug("RabbitMQ connexion blocked : " + e.Reason);
    }
}
