// Stands in for the BraroNia push broker: an MQTTnet.Server broker on loopback. Clients sign in with user id and
// session token (checked by the given authenticate), subscribe to topics and receive what the server publishes;
// a second connection with the same client id takes the session over (handled by MQTTnet).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace BraroNiaServer
{
    public class MqttBroker : IDisposable
    {
        private readonly MqttServer _server;

        // Topics subscribed per connected session (keyed by the session's item bag, unique per session).
        private readonly ConcurrentDictionary<object, HashSet<string>> _topics =
            new ConcurrentDictionary<object, HashSet<string>>(ReferenceEqualityComparer.Instance);

        public string Url { get; }

        /// <summary>Every message published, by topic (tests check what was pushed).</summary>
        public readonly List<(string topic, string message)> Published = new List<(string, string)>();

        public MqttBroker(int port, Func<string, string, bool> authenticate)
        {
            if (port == 0) port = Server.FreePort();
            var options = new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointPort(port)
                .Build();
            _server = new MqttServerFactory().CreateMqttServer(options);
            _server.ValidatingConnectionAsync += e =>
            {
                if (!authenticate(e.UserName, e.Password)) e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                return Task.CompletedTask;
            };
            _server.ClientSubscribedTopicAsync += e =>
            {
                var set = _topics.GetOrAdd(e.SessionItems, _ => new HashSet<string>());
                lock (set) set.Add(e.TopicFilter.Topic);
                return Task.CompletedTask;
            };
            _server.ClientUnsubscribedTopicAsync += e =>
            {
                if (_topics.TryGetValue(e.SessionItems, out var set)) lock (set) set.Remove(e.TopicFilter);
                return Task.CompletedTask;
            };
            _server.ClientDisconnectedAsync += e =>
            {
                _topics.TryRemove(e.SessionItems, out _);
                return Task.CompletedTask;
            };
            _server.StartAsync().GetAwaiter().GetResult();
            Url = $"mqtt://127.0.0.1:{port}";
        }

        public int SubscriberCount(string topic) => _topics.Values.Count(set =>
        {
            lock (set) return set.Contains(topic);
        });

        public void Publish(string topic, string message)
        {
            lock (Published) Published.Add((topic, message));
            var msg = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(message ?? "").Build();
            _server.InjectApplicationMessage(new InjectedMqttApplicationMessage(msg) { SenderClientId = "braronia" })
                .GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            _server.StopAsync().GetAwaiter().GetResult();
            _server.Dispose();
        }
    }
}
