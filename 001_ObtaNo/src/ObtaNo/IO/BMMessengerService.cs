/*
 * Queues messages from any thread and delivers them in arrival order from a pump's Update on the
 * frame thread. A messenger must be passed to AddMessenger before its messages are queued. A
 * handler receives them only if the sender object itself subscribed it to InternalMessage. The
 * queue and the handler list are the state shared between threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ObtaNo.Util.Logging;
using UnityEngine;

namespace ObtaNo.IO
{
    /// <summary>
    /// Carries messages raised on socket and timer threads over to the frame thread. Messages from
    /// each messenger given to AddMessenger are queued; a hidden GameObject's Update hands each one
    /// to the InternalMessage handler that belongs to its sender (the handler's target is the
    /// sender).
    /// </summary>
    public class BMMessengerService
    {
        private static ObtaNo.Util.Logging.ILogger log = LoggerFactory.GetLogger("BMMessengerService");
        private static readonly object instanceLock = new object();
        private static BMMessengerService instance;

        /// <summary>
        /// Written on raising threads and read on the frame thread; the concurrent queue needs no
        /// lock.
        /// </summary>
        private readonly ConcurrentQueue<Message> queue = new ConcurrentQueue<Message>();
        /// <summary>
        /// Locked on itself because subscribers may come and go from any thread.
        /// </summary>
        private readonly List<BMInternalMessageEvent> handlers = new List<BMInternalMessageEvent>();

        private class Message
        {
            public BMInternalMessenger sender;
            public string id;
            public object[] parameters;
        }

        private class MessagePump : MonoBehaviour
        {
            public BMMessengerService service;

            private void Update()
            {
                service.DeliverMessages();
            }
        }

        private BMMessengerService()
        {
            GameObject pump = new GameObject("BMMessengerService");
            // Hidden and kept across scene loads, so delivery does not stop with a scene change.
            pump.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(pump);
            pump.AddComponent<MessagePump>().service = this;
        }

        public static BMMessengerService getInstance()
        {
            // The lock keeps two first callers from building two services and two pumps.
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new BMMessengerService();
                }
                return instance;
            }
        }

        public event BMInternalMessageEvent InternalMessage
        {
            add { lock (handlers) { handlers.Add(value); } }
            remove { lock (handlers) { handlers.Remove(value); } }
        }

        public void AddMessenger(BMInternalMessenger messenger)
        {
            messenger.BMInternalMessage += Enqueue;
        }

        private void Enqueue(BMInternalMessenger sender, string id, params object[] p)
        {
            Message message = new Message();
            message.sender = sender;
            message.id = id;
            message.parameters = p;
            queue.Enqueue(message);
        }

        private void DeliverMessages()
        {
            Message message;
            // Messages queued while draining are also delivered in this same call.
            while (queue.TryDequeue(out message))
            {
                BMInternalMessageEvent[] current;
                lock (handlers)
                {
                    // Walking a copy lets handlers subscribe or unsubscribe during delivery.
                    current = handlers.ToArray();
                }
                foreach (BMInternalMessageEvent handler in current)
                {
                    // So SmartConnection's own HandleInternalMessage gets only that connection's
                    // messages; a static handler, whose target is null, gets none.
                    if (handler.Target != (object)message.sender)
                    {
                        continue;
                    }
                    try
                    {
                        handler(message.sender, message.id, message.parameters);
                    }
                    catch (Exception e)
                    {
                        // A throwing handler is logged and the remaining handlers and messages
                        // still run.
                        log.Error("Problem handling message " + message.id + ": " + e);
                    }
                }
            }
        }
    }
}
