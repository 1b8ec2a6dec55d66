using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Dorrorel_Core.Interfaces.Communications;
using RalveLin.State;
using Serilog;

namespace RalveLin
{
    public partial class VisionarySolutionsSeries5Driver
    {
        /// <summary>
        /// Each state object lives as long as the driver and is updated in place by the parsers, so
        /// references handed out stay current.
        /// </summary>
        public AudioInfo AudioInfo { get; } = new AudioInfo();

        public Audio Audio { get; } = new Audio();

        public Device Device { get; } = new Device();

        public Gpio Gpio { get; } = new Gpio();

        public Ip Ip { get; } = new Ip();

        public Ir Ir { get; } = new Ir();

        public Stream Stream { get; } = new Stream();

        public Usb Usb { get; } = new Usb();

        public Video Video { get; } = new Video();

        public VideoTiming VideoTiming { get; } = new VideoTiming();

        public VideoWall VideoWall { get; } = new VideoWall();

        /// <summary>
        /// Output mode sent in place of a stream when a host setter gets an empty address.
        /// </summary>
        public VideoOutput VideoOutputWhenNoEncoder { get; set; } = VideoOutput.Off;

        /// <summary>
        /// Send attempts are refused unless this is true; it is set in Register and cleared in
        /// Unregister.
        /// </summary>
        private bool _registered;
        private readonly IDorrorelCommunication _communicationDriver;
        //Use this semaphore to serialize communication to the adapter. Only one at a time
        private readonly SemaphoreSlim _messageInProgress = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Replaced on each Register because a cancelled source cannot be reset after Unregister.
        /// </summary>
        private CancellationTokenSource _cancelActivities = new CancellationTokenSource();

        public VisionarySolutionsSeries5Driver(IDorrorelCommunication communicationDriver)
        {
            ClassLogger.Debug("[{Device}]: Constructing Visionary Solutions Series 5 Driver", this);
            //Polling timers
            SetupPollingEvents();
            // Timers must be wired before the communication handlers are attached, since a connect
            // event starts them.
            SetupResetBufferTimer();

            _communicationDriver = communicationDriver;

            //Connect receive event handler
            _communicationDriver.DataReceived += CommunicationDriverOnDataReceived;


            // Connection changes come from the communication driver. Handlers here only start or
            // stop timers and clear the buffer.
            _communicationDriver.ConnectionChanged += (sender, args) =>
            {
                ClassLogger.Debug("[{Device}]: Connection To Communications Adapter Changed to [{ConnectionStatus}]",
                    this, args.IsConnected);


                if (args.IsConnected)
                {
                    //if polling is enabled, then start the polls
                    if (IsPolling)
                    {
                        ClassLogger.Debug("[{Device}]: Connected. Automatically starting polls", this);
                        StartPolling();
                    }
                    else //get the current values
                    {
                        ClassLogger.Debug("[{Device}]: Connected. Polling is disabled, Getting Current Devices status",
                            this);
                        // Fire-and-forget one-time snapshot. The three queries run in sequence
                        // through the semaphore.
                        Task.Run(async () =>
                        {
                            await GetStatusInfo();
                            await GetVideoInfo();
                            await GetAudioInfo();
                        });
                    }

                    return;
                }

                ClassLogger.Debug("[{Device}]: Disconnected. Automatically stopping polls, and clearing buffers", this);

                //an open socket a polling issue means the connection went bad without telling us. Adapter could have died, so we stop all polls until we are told we are still connected. 
                StopPolling();

                //Buffer handling
                _buffer.Clear();
                _resetBufferTimer.Stop();
            };
        }

        public void Register()
        {
            // A repeated Register does nothing, so no second Connect is issued and the token
            // source is not replaced.
            if (_registered) return;
            _registered = true;
            _cancelActivities = new CancellationTokenSource();
            ClassLogger.Debug("[{Device}]: Registering Visionary Solutions Series 5 Driver", this);
            _communicationDriver.Connect();
        }

        public void Unregister()
        {
            _registered = false;
            ClassLogger.Debug("[{Device}]: Unregistering Visionary Solutions Series 5 Driver. Commands Waiting {Number}",
                this, _messageInProgress.CurrentCount);
            _communicationDriver.Disconnect();
            // Cancelling frees senders blocked on the semaphore or in the post-send delay, which
            // then return false.
            _cancelActivities.Cancel();
        }

        /// <summary>
        /// Used as the {Device} label in every log line. It falls back to the IP address until the
        /// unit reports an Id.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Device.Id)) return Device.Id;
            return Ip.Address;
        }

        #region Private Communication

        private void SetupResetBufferTimer()
        {
            // This replaces the AutoReset=false set at construction, so once started the timer
            // repeats every 5 s until stopped.
            _resetBufferTimer.AutoReset = true;
            _resetBufferTimer.Enabled = false;

            _resetBufferTimer.Elapsed += (_, __) =>
            {
                ClassLogger.Verbose("[{Device}]: Buffer timer triggered", this);
                //If the buffer is not empty, and we got to the reset, then something went wrong and we should clear the buffer
                if (_buffer.Length <= 0) return;
                ClassLogger.Information("[{Device}]: Buffer Timer Elapsed. Buffer not empty. Clearing Buffer", this);
                _buffer.Clear();
            };
        }

        /// <summary>
        /// Helper method to send Query messages with 1 second timeout
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private async Task<bool> SendQueryMessage(string message)
        {
            return await SendMessageWithResponse(message, 1000);
        }

        /// <summary>
        /// Helper method to send Command messages with 3 second timeout
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private async Task<bool> SendCommandMessage(string message)
        {
            return await SendMessageWithResponse(message, 3000);
        }

        /// <summary>
        /// Enforces a timeout for sending a query or message. Waiting on the Driver's subscription of responses. 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="responseTimeout">How long to wait before timing out the request</param>
        /// <returns></returns>
        private async Task<bool> SendMessageWithResponse(string message, int responseTimeout = 3000)
        {
            if (!_registered)
            {
                ClassLogger.Warning("[{Device}]: Not Connected. Message: [{Message}] not sent", this, message);
                return false;
            }

            try
            {
                // Only one message is in flight at a time. Waiters are cancelled by Unregister.
                await _messageInProgress.WaitAsync(_cancelActivities.Token);
            }
            catch (OperationCanceledException)
            {
                ClassLogger.Warning("[{Device}]: Operation Cancelled: [{Message}] not sent", this, message);
                //if driver is being unregistered, we will have the cancellation token
                return false;
            }

            try
            {
                //setup task to wait for the response returned by the device
                var getMessageTask = new TaskCompletionSource<bool>(_cancelActivities.Token);

                var tokenSource = new CancellationTokenSource(responseTimeout);
                var timeout = new TaskCompletionSource<bool>();
                // The timeout is modelled as a second task so it can race the reply in WhenAny.
                tokenSource.Token.Register(() => timeout.SetResult(true));

                //local subscription for events we know we care about
                void EventSubscriber(object sender, Dictionary<string, Dictionary<string, string>> keyValues)
                {
                    bool success = false;
                    if (keyValues.TryGetValue("API", out var api))
                    {
                        if (api.TryGetValue("STATUS", out var status))
                        {
                            success = status.Contains("SUCCESS");
                        }
                    }

                    // SetResult throws if called twice, so the handler removes itself right after
                    // its first call.
                    getMessageTask.SetResult(success);
                    //unsubscribe from the current event
                    ResponseReceived -= EventSubscriber;
                }

                //Subscribe, and wait for response
                ResponseReceived += EventSubscriber;

                var messageTask = getMessageTask.Task;

                try
                {
                    ClassLogger.Debug("[{Device}]: Sending message {Message}", this, message);
                    await _communicationDriver.SendAsync(message);
                }
                catch (Exception e)
                {
                    ResponseReceived -= EventSubscriber;
                    //handle in case the token was caught during an await
                    if (_cancelActivities.IsCancellationRequested) return false;
                    ClassLogger.Debug("[{Device}]: Error while sending message {Error}", this, e.Message);
                    return false;
                }

                //Wait for the message to be acknowledged, or for us to time out
                var t = await Task.WhenAny(messageTask, timeout.Task);
                ResponseReceived -= EventSubscriber;

                //Handle another race condition where the driver was Unregistered, by a consumer call. The setup the method before we got a response.
                //If we want to be safe, use a new instance of the driver for a second connection.
                if (_registered == false) return false;

                //report timeout and return
                if (t == timeout.Task)
                {
                    ClassLogger.Warning("[{Device}] Timed Out waiting for response on message {Message}", this,
                        message);
                    // A late reply would otherwise be paired with the next message, so partial
                    // data is dropped.
                    _buffer.Clear(); //clear the buffer so we don't have a mess later
                    return false;
                }

                //report bad command and return
                if (!messageTask.Result)
                {
                    ClassLogger.Warning("[{Device}]: Bad Command was sent", this);
                    return false;
                }

                try
                {
                    // Runs before the finally releases the semaphore, so it spaces consecutive
                    // messages.
                    await Task.Delay(WaitBetweenMessages, _cancelActivities.Token);
                }
                catch (OperationCanceledException)
                {
                    return false;
                }

                return true;
            }
            finally
            {
                // Released on every path after a successful wait, including early returns and send
                // failures.
                _messageInProgress.Release();
            }
        }

        #endregion
    }
}
