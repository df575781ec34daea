/*
 * Sends and receives JSON-serialized objects over named ActiveMQ queues, and deletes queues, using
 * a broker URI and credentials copied from QueueConfiguration at construction. Each method creates
 * its own connection factory, opens and starts a connection, creates a session, performs one
 * operation and disposes everything, so no connection is shared between calls. Send and Recieve
 * catch any exception, log only its message, and report failure as false or default(T).
 */
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Microsoft.Extensions.Logging;
using System;

namespace Synergy.Core.QueueService
{
    public class ActiveMQService : IQueueService
    {
        private readonly ILogger<ActiveMQService> _logger;

        /// <summary>
        /// Copied once in the constructor and reused for every connection the methods open.
        /// </summary>
        private readonly string _brokerUri;
        private readonly string _userName;
        private readonly string _password;

        public ActiveMQService(ILogger<ActiveMQService> logger, QueueConfiguration queueConfiguration)
        {
            _brokerUri = queueConfiguration.BrokerUri;
            _userName = queueConfiguration.UserName;
            _password = queueConfiguration.Password;
            _logger = logger;
        }


        /// <summary>
        /// Returns true only once the producer's Send returns. A null item skips connecting
        /// entirely and returns false, and any exception is logged and also gives false.
        /// </summary>
        public bool Send<T>(string queueName, T queueItem)
        {
            bool result = false;

            try
            {
                var factory = new ConnectionFactory(_brokerUri);

                if (queueItem != null)
                {
                    string queueItemJson = System.Text.Json.JsonSerializer.Serialize(queueItem);
                    using (var connection = factory.CreateConnection(_userName, _password))
                    {
                        connection.Start();

                        using (var session = connection.CreateSession(AcknowledgementMode.AutoAcknowledge))
                        {
                            using (var dest = session.GetQueue(queueName))
                            using (var eventProducer = session.CreateProducer(dest))
                            {
                                // Persistent delivery asks the broker to store the message so it
                                // is not lost if the broker restarts.
                                eventProducer.DeliveryMode = MsgDeliveryMode.Persistent;

                                // The body is plain JSON text, which is why Recieve expects an
                                // ITextMessage.
                                eventProducer.Send(session.CreateTextMessage(queueItemJson));
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Receive() has no timeout, so this call waits until a message arrives on the queue. Under
        /// AutoAcknowledge the message counts as consumed once Receive returns, before any
        /// deserialization happens here.
        /// </summary>
        public T Recieve<T>(string queueName)
        {
            T queueItem = default;
            try
            {
                var factory = new ConnectionFactory(_brokerUri);

                using (var connection = factory.CreateConnection(_userName, _password))
                {
                    connection.Start();

                    using (ISession session = 
                        connection.CreateSession(AcknowledgementMode.AutoAcknowledge))
                    {
                        using (var dest = session.GetQueue(queueName))
                        using (var consumer = session.CreateConsumer(dest))
                        {
                            var message = consumer.Receive();

                            if (message is ITextMessage textMessage)
                            {
                                queueItem = System.Text.Json.JsonSerializer.Deserialize<T>(textMessage.Text);
                            }
                            else
                            {
                                // queueItem stays default(T) in this case.
                                _logger.LogInformation("Unexpected message type: " + message.GetType().Name);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex.Message);
            }

            // Gives default(T), which is null for reference types, after a non-text message or any
            // logged exception.
            return queueItem;
        }

        /// <summary>
        /// The result is cast to the concrete ActiveMQ Connection because DeleteDestination belongs
        /// to that type, not to IConnection. Only the delete call is inside the try, and a failure
        /// there returns false.
        /// </summary>
        public bool DeleteQueue(string queueName)
        {
            bool retVal = false;

            using (Connection c = new ConnectionFactory(_brokerUri).CreateConnection(_userName, _password) as Connection)
            using (var session = c.CreateSession())
            {
                var queue = session.GetQueue(queueName);

                try
                {
                    c.DeleteDestination(queue);
                    retVal = true;
                }
                catch
                {
                    retVal = false;
                }
            }

            return retVal;
        }
    }
}
