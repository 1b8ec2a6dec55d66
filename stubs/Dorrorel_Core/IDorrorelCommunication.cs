// Stand-in for the outside Dorrorel_Core framework's communication interface (not served by any
// registry); it holds only the members the driver calls.
using System;
using System.Threading.Tasks;

namespace Dorrorel_Core.Interfaces.Communications
{
    public interface IDorrorelCommunication
    {
        bool IsConnected { get; }

        event EventHandler<DataReceivedEventArgs> DataReceived;

        event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        void Connect();

        void Disconnect();

        Task SendAsync(string message);
    }
}
