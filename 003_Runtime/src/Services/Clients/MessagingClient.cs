// Push channel of the SDK: one MQTT connection per signed-in user (MQTTnet 5), messages delivered per topic.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MQTTnet;
using UnityEngine;

namespace BraroNia.Infra.Messaging
{
    /// <summary>Receives the string messages of one subscribed topic.</summary>
    public class MessagingReceiver
    {
        public delegate void ReceivedStringMessageDelegate(string message, string mime);

        public event ReceivedStringMessageDelegate OnReceiveStringMessage;

        public string Topic { get; }

        public MessagingReceiver(string topic)
        {
            Topic = topic;
        }

        internal void Receive(string message, string mime) => OnReceiveStringMessage?.Invoke(message, mime);
    }

    /// <summary>
    /// MQTT client of the game's push messages. The broker is given as mqtt://host:port; the user signs in
    /// with its user id and session token; the client id is unique per game and user.
    /// </summary>
    public class MessagingClient
    {
        private readonly int _gameId;
        private readonly Uri _broker;
        private readonly List<MessagingReceiver> _receivers = new List<MessagingReceiver>();
        private readonly object _lock = new object();
        private IMqttClient _client;
        private readonly System.Threading.SemaphoreSlim _connecting = new System.Threading.SemaphoreSlim(1, 1);

        public event Action OnConnectionSuccess;

        public event Action<MqttClientDisconnectReason, bool> OnDisConnect;

        public MessagingClient(int gameId, string brokerUrl)
        {
            _gameId = gameId;
            var url = string.IsNullOrEmpty(brokerUrl) ? BraroNia.Services.Core.ServiceSettings.MessagingUrl : brokerUrl;
            _broker = new Uri(url.Contains("://") ? url : "mqtt://" + url);
        }

        public bool IsConnected => _client != null && _client.IsConnected;

        /// <summary>
        /// Connect as the user; subscriptions of an earlier connection are dropped (open them again after). A call waits
        /// for one still connecting (two connections under the user's one client id would take each other over).
        /// </summary>
        public async Task ConnectAsUser(long userId, string token)
        {
            await _connecting.WaitAsync();
            try
            {
                await ConnectOnce(userId, token);
            }
            finally
            {
                _connecting.Release();
            }
        }

        private async Task ConnectOnce(long userId, string token)
        {
            lock (_lock) _receivers.Clear();
            await DisconnectAsync();
            var client = new MqttClientFactory().CreateMqttClient();
            client.ApplicationMessageReceivedAsync += OnMessage;
            client.ConnectedAsync += _ =>
            {
                OnConnectionSuccess?.Invoke();
                return Task.CompletedTask;
            };
            client.DisconnectedAsync += e =>
            {
                OnDisConnect?.Invoke(e.Reason, e.ClientWasConnected);
                return Task.CompletedTask;
            };
            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(_broker.Host, _broker.Port > 0 ? _broker.Port : 1883)
                .WithClientId($"{_gameId}-{userId}")
                .WithCredentials(userId.ToString(), token ?? string.Empty)
                .WithCleanSession()
                .Build();
            _client = client;
            try
            {
                var result = await client.ConnectAsync(options);
                if (result.ResultCode != MqttClientConnectResultCode.Success)
                    Debug.LogWarning($"[Messaging] cannot connect to {_broker}: {result.ResultCode}");
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Messaging] cannot connect to {_broker}: {e.Message}");
            }
        }

        /// <summary>Listen to a topic; messages published to it reach the returned receiver (it replaces an earlier one of the topic).</summary>
        public MessagingReceiver OpenSubscribingConnection(string topic)
        {
            var receiver = new MessagingReceiver(topic);
            lock (_lock)
            {
                _receivers.RemoveAll(r => r.Topic == topic);
                _receivers.Add(receiver);
            }

            if (IsConnected) _ = SubscribeAsync(topic);
            return receiver;
        }

        private async Task SubscribeAsync(string topic)
        {
            try
            {
                await _client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter(topic).Build());
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Messaging] cannot subscribe to {topic}: {e.Message}");
            }
        }

        private Task OnMessage(MqttApplicationMessageReceivedEventArgs e)
        {
            var topic = e.ApplicationMessage.Topic;
            var text = e.ApplicationMessage.ConvertPayloadToString();
            var mime = e.ApplicationMessage.ContentType ?? "text/plain";
            MessagingReceiver[] receivers;
            lock (_lock) receivers = _receivers.ToArray();
            foreach (var receiver in receivers)
            {
                if (receiver.Topic == topic)
                    receiver.Receive(text, mime);
            }

            return Task.CompletedTask;
        }

        public void Disconnect()
        {
            lock (_lock) _receivers.Clear();
            _ = DisconnectAsync();
        }

        private async Task DisconnectAsync()
        {
            var client = _client;
            _client = null;
            if (client == null) return;
            try
            {
                if (client.IsConnected) await client.DisconnectAsync();
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Messaging] disconnect: {e.Message}");
            }
            finally
            {
                client.Dispose();
            }
        }
    }
}
