// Stand-in for the outside Dorrorel_Core framework's received-data event args.
using System;

namespace Dorrorel_Core.Interfaces.Communications
{
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(string data)
        {
            String = data;
        }

        public string String { get; }
    }
}
