// A plain stand-in for the Apache.NMS ActiveMQ client, which no registry here serves. It talks to
// no broker: the broker's queues live in this process's memory, one FIFO queue per name shared by
// every connection, so what a process sends, that process can receive.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Apache.NMS
{
    public enum AcknowledgementMode { AutoAcknowledge }
    public enum MsgDeliveryMode { Persistent }
    public interface IMessage { }
    public interface ITextMessage : IMessage { string Text { get; } }
    public interface IDestination : IDisposable { }
    public interface IQueue : IDestination { }

    public interface IConnection : IDisposable
    {
        void Start();
        ISession CreateSession(AcknowledgementMode acknowledgementMode);
    }

    public interface ISession : IDisposable
    {
        IQueue GetQueue(string name);
        IMessageProducer CreateProducer(IDestination destination);
        IMessageConsumer CreateConsumer(IDestination destination);
        ITextMessage CreateTextMessage(string text);
    }

    public interface IMessageProducer : IDisposable
    {
        MsgDeliveryMode DeliveryMode { get; set; }
        void Send(IMessage message);
    }

    public interface IMessageConsumer : IDisposable { IMessage Receive(); }
}

namespace Apache.NMS.ActiveMQ
{
    public class ConnectionFactory
    {
        public ConnectionFactory(string brokerUri)
        {
            // A client parses the broker's address before it can connect.
            _ = new Uri(brokerUri);
        }

        public IConnection CreateConnection(string userName, string password) => new Connection();
    }

    public class Connection : IConnection, ISession
    {
        private static readonly Dictionary<string, Queue<IMessage>> _queues = new Dictionary<string, Queue<IMessage>>();

        public void Start() { }

        public ISession CreateSession(AcknowledgementMode acknowledgementMode) => this;
        public ISession CreateSession() => this;
        public IQueue GetQueue(string name) => new Destination { Name = name };
        public IMessageProducer CreateProducer(IDestination destination) => (Destination)destination;
        public IMessageConsumer CreateConsumer(IDestination destination) => (Destination)destination;
        public ITextMessage CreateTextMessage(string text) => new TextMessage { Text = text };

        public void DeleteDestination(IDestination destination)
        {
            lock (_queues)
            {
                _queues.Remove(((Destination)destination).Name);
            }
        }

        public void Dispose() { }

        private class TextMessage : ITextMessage { public string Text { get; set; } }

        /// <summary>
        /// A named queue, and the producer and consumer that send to it and receive from it.
        /// </summary>
        private class Destination : IQueue, IMessageProducer, IMessageConsumer
        {
            public string Name { get; set; }
            public MsgDeliveryMode DeliveryMode { get; set; }

            public void Send(IMessage message)
            {
                lock (_queues)
                {
                    if (!_queues.TryGetValue(Name, out var queue))
                    {
                        _queues[Name] = queue = new Queue<IMessage>();
                    }
                    queue.Enqueue(message);
                    Monitor.PulseAll(_queues);
                }
            }

            public IMessage Receive()
            {
                lock (_queues)
                {
                    Queue<IMessage> queue;
                    while (!_queues.TryGetValue(Name, out queue) || queue.Count == 0)
                    {
                        Monitor.Wait(_queues);
                    }
                    return queue.Dequeue();
                }
            }

            public void Dispose() { }
        }
    }
}
