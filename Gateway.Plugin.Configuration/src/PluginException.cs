/*
 * Exception raised for plugin repository failures; its three constructors pass the message and
 * inner exception straight to Exception.
 */
using System;

namespace Gateway.Plugin.Configuration
{
    [Serializable]
    public class PluginException : Exception
    {
        public PluginException() { }

        public PluginException(String msg)
            : base(msg) { }

        public PluginException(String msg, Exception inner)
            : base(msg, inner) { }
    }
}
