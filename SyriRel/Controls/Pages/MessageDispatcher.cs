/*
 * Routes string-keyed messages to a single static handler. Registering a new handler replaces the
 * old one, and messages sent before any registration are dropped. The handler runs synchronously
 * on the sender's thread.
 */
using System;

namespace SyriRel.Controls.Pages
{
    public class MessageDispatcher
    {
        static IMessageHandler messageHandler;
        public static void RegisterHandler(IMessageHandler handler)
        {
            messageHandler = handler;
        }

        public static void SendMessage(string key, Object e)
        {
            if (messageHandler != null)
                messageHandler.Message(key, e);
        }
    }
}
