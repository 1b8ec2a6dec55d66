// Stand-in for the outside Dorrorel_Core framework's connection-changed event args.
using System;

namespace Dorrorel_Core.Interfaces.Communications
{
    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }
}
