/*
 * Runs the driver's polling, state-change events and response parsing. Four timers fire queries
 * through SendQueryMessage, which serializes them with commands; StartPolling and StopPolling run
 * the timers, and ProcessGpio also switches the GPIO timer. Text from the communication adapter is
 * appended to a shared buffer, cut into responses at each known API.STATUS terminator, and each
 * successful response goes to Parse. Parse groups key=value pairs by their dotted prefix, hands
 * the groups to the state objects, raises a change event only when a state object reports an
 * update, and then raises ResponseReceived so a waiting SendMessageWithResponse can finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using Dorrorel_Core.Interfaces.Communications;
using RalveLin.State;
using Serilog;

namespace RalveLin
{
    public partial class VisionarySolutionsSeries5Driver
    {
        #region Logging

        /// <summary>
        /// The default is the global Serilog logger tagged with this class as its source context.
        /// </summary>
        private ILogger _classLogger = Log.Logger.ForContext<VisionarySolutionsSeries5Driver>();

        public ILogger ClassLogger
        {
            get => _classLogger;
            // Any supplied logger is tagged with this class's context too, so replacing the logger
            // keeps the same source context on every entry.
            set => _classLogger = value.ForContext<VisionarySolutionsSeries5Driver>();
        }

        #endregion

        #region Polling

        /// <summary>
        /// Records that polling is wanted, not that timers are running: it stays true across
        /// disconnects, and the ConnectionChanged handler reads it to restart polls on reconnect or
        /// to run one status, video and audio query instead.
        /// </summary>
        public bool IsPolling { get; private set; }

        /// <summary>
        /// Periods from the constants: video timing every 2 s, audio info 4 s, status 5 s, GPIO 4
        /// s; SetupPollingEvents leaves each one disabled until started.
        /// </summary>
        private readonly Timer _videoTimingPollTimer = new Timer(VIDEO_TIMING_POLL_TIME);
        private readonly Timer _audioInfoPollTimer = new Timer(AUDIO_INFO_POLL_TIME);
        private readonly Timer _statusPollTimer = new Timer(STATUS_POLL_TIME);
        private readonly Timer _gpioPollTimer = new Timer(GPIO_POLL_TIME);

        private void SetupPollingEvents()
        {
            _videoTimingPollTimer.AutoReset = true;
            _videoTimingPollTimer.Enabled = false;
            // Elapsed runs on a thread-pool thread and the handlers are async lambdas, so a tick
            // does not wait for the previous query; overlapping queries queue on the semaphore in
            // SendMessageWithResponse, and each one's 1 s response timeout starts only after it
            // holds the semaphore.
            _videoTimingPollTimer.Elapsed += async (s, e) => await GetVideoInfo();

            _audioInfoPollTimer.AutoReset = true;
            _audioInfoPollTimer.Enabled = false;
            _audioInfoPollTimer.Elapsed += async (s, e) => await GetAudioInfo();

            _statusPollTimer.AutoReset = true;
            _statusPollTimer.Enabled = false;
            _statusPollTimer.Elapsed += async (s, e) => await GetStatusInfo();

            _gpioPollTimer.AutoReset = true;
            _gpioPollTimer.Enabled = false;
            // The GPIO poll asks only for the four GPIO keys; its reply ends in SUCCESS_QUERY_KEY
            // and is handled by the SUCCESS_QUERY_KEY check in Parse, which passes the UNIT group
            // to ProcessGpio.
            _gpioPollTimer.Elapsed += async (s, e) =>
                await SendQueryMessage("CMD=START&UNIT.ID=ALL&QUERY.KEY=UNIT.GPIO_IN1&QUERY.KEY=UNIT.GPIO_IN2&QUERY.KEY=UNIT.GPIO_OUT1&QUERY.KEY=UNIT.GPIO_OUT2&CMD=END\n");
        }

        /// <summary>
        /// Start the polling every 5000ms. 
        /// </summary>
        public void EnablePolling()
        {
            // The flag is set even while disconnected; in that case the timers start from the
            // ConnectionChanged handler once the adapter reports a connection.
            IsPolling = true;
            ClassLogger.Debug("[{Device}]: Enabling Polling", this);
            if (_communicationDriver.IsConnected)
            {
                ClassLogger.Debug("[{Device}]: Adapter is online, polling right away", this);
                StartPolling();
            }
        }

        /// <summary>
        /// Actually starts the polling. Gets called if polling is enabled and the adapter is connected
        /// </summary>
        private void StartPolling()
        {
            // The GPIO timer is also started and stopped by ProcessGpio, depending on the unit's
            // reported GPIO Enabled state; here it resumes only while that state is enabled.
            ClassLogger.Debug("[{Device}]: Starting Status Poll. Polling every {PollTime}", this, STATUS_POLL_TIME);
            _statusPollTimer.Start();
            ClassLogger.Debug("[{Device}]: Starting Video Timing Poll. Polling every {PollTime}", this, VIDEO_TIMING_POLL_TIME);
            _videoTimingPollTimer.Start();
            ClassLogger.Debug("[{Device}]: Starting Audio Info Poll. Polling every {PollTime}", this, AUDIO_INFO_POLL_TIME);
            _audioInfoPollTimer.Start();
            // GPIO polling joins only if the last reported GPIO state was enabled; ProcessGpio
            // starts it later if the unit reports GPIO enabled.
            if (Gpio.Enabled) StartGpioPoll();
        }

        /// <summary>
        /// Stop Polling.
        /// </summary>
        public void DisablePolling()
        {
            ClassLogger.Debug("[{Device}]: Disable Polling", this);
            // Clearing the flag first means a later reconnect runs the one-off queries instead of
            // restarting the timers.
            IsPolling = false;
            StopPolling();
        }

        /// <summary>
        /// Stop the Current Polling. Typically called when the adapter disconnects
        /// </summary>
        private void StopPolling()
        {
            ClassLogger.Debug("[{Device}]: Stopping Status Poll", this);
            // StopPolling leaves IsPolling unchanged, so a disconnect pauses polls that resume on
            // the next connection.
            _statusPollTimer.Stop();
            ClassLogger.Debug("[{Device}]: Stopping Video Timing Poll", this);
            _videoTimingPollTimer.Stop();
            ClassLogger.Debug("[{Device}]: Stopping Audio Info Poll", this);
            _audioInfoPollTimer.Stop();
            // The GPIO timer is stopped regardless of Gpio.Enabled; stopping an already stopped
            // timer has no effect.
            StopGpioPoll();
        }

        private void StartGpioPoll()
        {
            ClassLogger.Debug("[{Device}]: Starting GPIO Poll. Polling every {PollTime}", this, GPIO_POLL_TIME);
            _gpioPollTimer.Start();
        }

        private void StopGpioPoll()
        {
            ClassLogger.Debug("[{Device}]: Stopping GPIO Poll", this);
            _gpioPollTimer.Stop();
        }

        #region Polling Task Methods

        private async Task GetVideoInfo()
        {
            // The return value is ignored because state arrives through Parse and the change
            // events, not through the acknowledgement flag; the trailing newline is part of each
            // query string.
            await SendQueryMessage("CMD=START&UNIT.ID=ALL&QUERY.VIDEO_TIMING=TRUE&CMD=END\n");
        }

        private async Task GetAudioInfo()
        {
            await SendQueryMessage("CMD=START&UNIT.ID=ALL&QUERY.AUDIO_INFO=TRUE&CMD=END\n");
        }

        private async Task GetStatusInfo()
        {
            // A QUERY.ALL reply is the one Parse routes to the Stream, VideoWall, Video, Device,
            // GPIO, IP, IR, Audio and USB handlers.
            await SendQueryMessage("CMD=START&UNIT.ID=ALL&QUERY.ALL=TRUE&CMD=END\n");
        }

        #endregion

        #endregion

        #region Outbound Events

        #region AudioInfo

        public event EventHandler<AudioInfoEventArgs> AudioInfoChanged;

        private void ProcessAudioInfo(string audioInfoProps)
        {
            // ProcessNewData reports whether anything changed, so identical repeated polls raise
            // no event; AudioInfo gets the raw AUDIO.INFO string rather than a dictionary.
            var updated = AudioInfo.ProcessNewData(audioInfoProps);
            if (!updated) return;
            SendAudioInfoUpdate();
        }

        private void SendAudioInfoUpdate()
        {
            // Each Send…Update copies the current state properties into a new args object, and the
            // command setters call these methods directly to report locally assumed state.
            var audioInfo = new AudioInfoEventArgs
            {
                State = AudioInfo.State,
                Source = AudioInfo.Source,
                Format = AudioInfo.Format,
                Type = AudioInfo.Type,
                SampleFreq = AudioInfo.SampleFreq,
                SampleSize = AudioInfo.SampleSize,
                ValidChannels = AudioInfo.ValidChannels
            };

            ClassLogger.Information("[{Device}]: Audio Information Changed Sending Update {@AudioInfo}", this,
                audioInfo);

            // When reached from Parse, this raise and every other change event run inside the
            // receive lock, so a slow handler delays processing of later received data.
            AudioInfoChanged?.Invoke(this, audioInfo);
        }

        #endregion

        #region Audio

        public event EventHandler<AudioEventArgs> AudioChanged;

        private void ProcessAudio(IReadOnlyDictionary<string, string> audioProps)
        {
            var updated = Audio.ProcessNewData(audioProps);
            if (!updated) return;
            SendAudioUpdate();
        }

        private void SendAudioUpdate()
        {
            var audio = new AudioEventArgs
            {
                DacMute = Audio.DacMute,
                DacMux = Audio.DacMux,
                Mute = Audio.Mute,
                Volume = Audio.Volume
            };

            ClassLogger.Information("[{Device}]: Audio Data Changed Sending Update {@Audio}", this, audio);

            AudioChanged?.Invoke(this, audio);
        }

        #endregion

        #region Device

        public event EventHandler<DeviceEventArgs> DeviceChanged;

        private void ProcessDevice(Dictionary<string, string> dataProps)
        {
            // Receives the whole UNIT group; during QUERY.ALL the same dictionary is also passed
            // to ProcessGpio.
            var updated = Device.ProcessNewData(dataProps);
            if (!updated) return;
            SendDeviceUpdate();
        }

        private void SendDeviceUpdate()
        {
            var device = new DeviceEventArgs
            {
                DuetInstalled = Device.DuetInstalled,
                MacAddress = Device.MacAddress,
                Firmware = Device.Firmware,
                FirmwareDate = Device.FirmwareDate,
                Id = Device.Id,
                Model = Device.Model,
                Serial = Device.Serial,
                IsEncoder = Device.IsEncoder
            };

            ClassLogger.Information("[{Device}]: Device Info Changed Sending Update {@NewDevice}", this, device);

            DeviceChanged?.Invoke(this, device);
        }

        #endregion

        #region GPIO

        public event EventHandler<GpioEventArgs> GpioChanged;

        private void ProcessGpio(IReadOnlyDictionary<string, string> gpioProps)
        {
            // GPIO data arrives from the UNIT group (QUERY.ALL replies and the GPIO key query) or
            // from a GPIO group.
            var updated = Gpio.ProcessNewData(gpioProps);
            if (!updated) return;

            SendGpioUpdate();
            // After a change the GPIO timer follows the reported Enabled flag without checking
            // IsPolling, so a QUERY.ALL reply with GPIO enabled starts GPIO polling by itself.
            if (Gpio.Enabled) StartGpioPoll();
            else StopGpioPoll();
        }

        private void SendGpioUpdate()
        {
            var gpio = new GpioEventArgs
            {
                GpioIn1 = Gpio.GpioIn1,
                GpioIn2 = Gpio.GpioIn2,
                GpioOut1 = Gpio.GpioOut1,
                GpioOut2 = Gpio.GpioOut2,
                Enabled = Gpio.Enabled
            };

            ClassLogger.Information("[{Device}]: GPIO Info Changed Sending Update {@NewGpio}", this, gpio);

            GpioChanged?.Invoke(this, gpio);
        }

        #endregion

        #region IP

        public event EventHandler<IpEventArgs> IpChanged;

        private void ProcessIp(IReadOnlyDictionary<string, string> ipProps)
        {
            // Ip.Address is also what ToString returns while Device.Id is blank, so log lines name
            // the unit by address until an Id arrives.
            var updated = Ip.ProcessNewData(ipProps);
            if (!updated) return;

            SendIpUpdate();
        }

        private void SendIpUpdate()
        {
            var ipData = new IpEventArgs
            {
                DhcpMode = Ip.DhcpMode,
                Address = Ip.Address,
                Gateway = Ip.Gateway,
                NetMask = Ip.NetMask,
                DnsServer = Ip.DnsServer,
                VlanTrunkMode = Ip.VlanTrunkMode,
                VlanTagDante = Ip.VlanTagDante,
                VlanTagStream = Ip.VlanTagStream
            };

            ClassLogger.Information("[{Device}]: IP Data Changed Sending Update {@Ip}", this, ipData);

            IpChanged?.Invoke(this, ipData);
        }

        #endregion

        #region IR

        public event EventHandler<IrEventArgs> IrChanged;

        private void ProcessIr(IReadOnlyDictionary<string, string> irProps)
        {
            // A change here affects SendIr and SetGpioOut output 2, both of which read Ir.Enabled.
            var updated = Ir.ProcessNewData(irProps);
            if (!updated) return;
            SendIrUpdate();
        }

        private void SendIrUpdate()
        {
            var ir = new IrEventArgs
            {
                Enabled = Ir.Enabled
            };

            ClassLogger.Information("[{Device}]: IR Info Changed Sending Update {@NewIr}", this, ir);

            IrChanged?.Invoke(this, ir);
        }

        #endregion

        #region Stream

        public event EventHandler<StreamEventArgs> StreamChanged;

        private void ProcessStream(IReadOnlyDictionary<string, string> streamProps)
        {
            var updated = Stream.ProcessNewData(streamProps);
            if (!updated) return;
            SendStreamUpdate();
        }

        private void SendStreamUpdate()
        {
            var stream = new StreamEventArgs
            {
                Host = Stream.Host,
                Mode = Stream.Mode,
                Audio = Stream.Audio,
                HostAudio = Stream.HostAudio,
                HostVideo = Stream.HostVideo,
                HostUsb = Stream.HostUsb,
                ConnectType = Stream.ConnectType
            };

            ClassLogger.Information("[{Device}]: Stream Changed Sending Update {@Stream}", this, stream);

            StreamChanged?.Invoke(this, stream);
        }

        #endregion

        #region Usb

        public event EventHandler<UsbEventArgs> UsbChanged;

        private void ProcessUsb(IReadOnlyDictionary<string, string> usbProps)
        {
            // A change in Usb.Enabled decides whether SetHostUsbIpAddress sends anything.
            var updated = Usb.ProcessNewData(usbProps);
            if (!updated) return;
            SendUsbUpdate();
        }

        private void SendUsbUpdate()
        {
            var usb = new UsbEventArgs
            {
                KvmFast = Usb.KvmFast,
                UsbMode = Usb.UsbMode,
                Enabled = Usb.Enabled
            };

            ClassLogger.Information("[{Device}]: Usb Information Changed Sending Update {@Usb}", this, usb);

            UsbChanged?.Invoke(this, usb);
        }

        #endregion

        #region Video

        public event EventHandler<VideoEventArgs> VideoChanged;

        private void ProcessVideo(IReadOnlyDictionary<string, string> videoProps)
        {
            // Video state also changes outside polling: the host, host video and OSD setters
            // assign Video fields and call SendVideoUpdate directly.
            var updated = Video.ProcessNewData(videoProps);
            if (!updated) return;
            SendVideoUpdate();
        }

        private void SendVideoUpdate()
        {
            var video = new VideoEventArgs()
            {
                HdcpForceOn = Video.HdcpForceOn,
                GenLock = Video.GenLock,
                Format = Video.Format,
                Output = Video.Output,
                PowerSave = Video.PowerSave,
                SourceTimeout = Video.SourceTimeout,
                OsdText = Video.OsdText
            };

            ClassLogger.Information("[{Device}]: Video Data Changed Sending Update {@Video}", this, video);

            VideoChanged?.Invoke(this, video);
        }

        #endregion

        #region VideoTiming

        public event EventHandler<VideoTimingEventArgs> VideoTimingChanged;

        private void ProcessVideoTiming(
            IReadOnlyDictionary<string, string> videoTimingProps)
        {
            // Only the TIMING entry of the VIDEO group is used; without it nothing happens. Trim
            // removes surrounding whitespace, such as a trailing newline when TIMING is the last
            // pair.
            if (!videoTimingProps.TryGetValue("TIMING", out var timingProps)) return;
            timingProps = timingProps.Trim();

            // The literal Not Available resets timing through SetNoTimingInfo; any other text is
            // parsed by VideoTiming.ProcessNewData.
            var updated = timingProps == "Not Available" ? VideoTiming.SetNoTimingInfo() : VideoTiming.ProcessNewData(timingProps);

            if (!updated) return;
            SendVideoTimingUpdate();
        }

        private void SendVideoTimingUpdate()
        {
            var timing = new VideoTimingEventArgs
            {
                HdcpPresent = VideoTiming.HdcpPresent,
                HdcpType = VideoTiming.HdcpType,
                HdcpConvert = VideoTiming.HdcpConvert,
                RefreshRate = VideoTiming.RefreshRate,
                HorizontalResolution = VideoTiming.HorizontalResolution,
                VerticalResolution = VideoTiming.VerticalResolution,
                SignalType = VideoTiming.SignalType,
                VideoSignalPresent = VideoTiming.VideoSignalPresent
            };

            ClassLogger.Information("[{Device}]: Video Timing Changed Sending Update {@VideoTiming}", this, timing);

            VideoTimingChanged?.Invoke(this, timing);
        }

        #endregion

        #region VideoWall

        public event EventHandler<VideoWallEventArgs> VideoWallChanged;

        private void ProcessVideoWall(
            IReadOnlyDictionary<string, string> videoWallProps)
        {
            // Video wall state is reported here by polls and also by the Activate and Deactivate
            // commands through SendVideoWallUpdate.
            var updated = VideoWall.ProcessNewData(videoWallProps);
            if (!updated) return;

            SendVideoWallUpdate();
        }

        private void SendVideoWallUpdate()
        {
            var videoWall = new VideoWallEventArgs
            {
                Column = VideoWall.Column,
                MaxColumns = VideoWall.MaxColumns,
                MaxRows = VideoWall.MaxRows,
                OverallHeight = VideoWall.OverallHeight,
                OverallWidth = VideoWall.OverallWidth,
                Rotate = VideoWall.Rotate,
                Row = VideoWall.Row,
                Stretch = VideoWall.Stretch,
                VisibleHeight = VideoWall.VisibleHeight,
                VisibleWidth = VideoWall.VisibleWidth,
                Enabled = VideoWall.Enabled,
                Active = VideoWall.Active,
            };

            ClassLogger.Information("[{Device}]: Video Wall Changed:  Sending Update {@VideoWall}", this, videoWall);

            VideoWallChanged?.Invoke(this, videoWall);
        }

        #endregion

        #endregion

        #region HttpResponse Handling

        /// <summary>
        /// Declared single-shot at 5 s, but the constructor's SetupResetBufferTimer switches it to
        /// AutoReset and adds the handler that clears a non-empty buffer; each receipt restarts it,
        /// so leftover partial data is discarded after 5 s without new data.
        /// </summary>
        private readonly Timer _resetBufferTimer = new Timer(5000) { AutoReset = false };

        /// <summary>
        /// SendMessageWithResponse subscribes to this for one request at a time; Parse and the
        /// bad-command branch below raise it.
        /// </summary>
        private event EventHandler<Dictionary<string, Dictionary<string, string>>> ResponseReceived;
        /// <summary>
        /// The buffer is shared: the connection handler, the reset timer and a timed-out request
        /// all clear it from other threads.
        /// </summary>
        private readonly ThreadSafeStringBuilder _buffer = new ThreadSafeStringBuilder();
        /// <summary>
        /// Guards the parse of the buffer; appends happen before the lock, so text arriving during
        /// a parse stays after the removed prefix and is examined on the next receipt.
        /// </summary>
        private readonly object _receiveProcessLock = new object();

        /// <summary>
        /// These are the response terminators the splitter searches for, failures and successes
        /// alike; every one ends with a newline.
        /// </summary>
        private readonly List<string> _commands = new List<string>
        {
            BAD_COMMAND1,
            BAD_COMMAND2,
            BAD_STATUS,
            BAD_COMMAND3,
            QUERY_SUCCESS,
            QUERY_KEY_SUCCESS,
            COMMAND_SUCCESS
        };

        /// <summary>
        /// Useful for when the device does not respond to commands as quickly in some cases.
        /// </summary>
        public ushort WaitBetweenMessages { get; set; } = 50;

        /// <summary>
        /// Separates how data was received. Raises events as appropriately
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataReceived"></param>
        private void CommunicationDriverOnDataReceived(object sender, DataReceivedEventArgs dataReceived)
        {
            #region local methods

            /// <summary>
            /// Take the data received, find all the index,  sort, and return
            /// </summary>
            /// <param name="message"></param>
            /// <returns></returns>
            List<int> FindIndexCommands(string message)
            {
                // Each constant is run as a regex over the whole text and every match contributes
                // its end offset. Example: A&API.STATUS=SUCCESS followed by a newline and then B
                // yields one offset, 21, just after the newline.
                var indexList = _commands.SelectMany(s => Regex
                        .Matches(message, s)
                        .Cast<Match>()
                        .Select(match => match.Index + match.Length))
                        .ToList();

                // Sorting merges the offsets from the different patterns into arrival order so
                // slices are cut front to back.
                indexList.Sort();
                return indexList;
            }

            /// <summary>
            /// Clear buffer if it gets too large
            /// </summary>
            void CheckBufferSize()
            {
                var buffLen = _buffer.Length;
                // 4000 characters is the ceiling for unterminated data; beyond it the whole
                // buffer, including any partial response, is dropped.
                if (buffLen <= 4000) return;
                ClassLogger.Debug("[{Device}]: Buffer Length [{Length}] Too Long. Clearing", this, buffLen);
                _buffer.Clear();
                
            }
            #endregion
            
            //Add incoming characters to buffer
            _buffer.Append(dataReceived.String);

            // Timer restart, slicing and buffer trimming all run under the lock, so two receipts
            // never process the same text twice.
            lock (_receiveProcessLock)
            {
                //Restart the reset buffer timer since we received characters
                _resetBufferTimer.Stop();
                _resetBufferTimer.Start();

                var messageToProcess = _buffer.ToString();
                // The buffer can be empty here when another thread cleared it after the append
                // above.
                if (string.IsNullOrEmpty(messageToProcess)) return;
                ClassLogger.Debug("[{Device}]: Received [{MessageLength}] bytes", this, messageToProcess.Length);
                ClassLogger.Verbose("-->[{MessageToProcess}]", messageToProcess);

                var messageCompleteIndex = FindIndexCommands(messageToProcess);

                //Empty list means there was no valid response found
                if (messageCompleteIndex.Count == 0)
                {
                    // With no terminator found the text is kept for the next receipt; only the
                    // size check or the reset timer can discard it.
                    ClassLogger.Debug("[{Device}]: Incomplete Message. Waiting for more", this);
                    CheckBufferSize();
                    return;
                }

                int index = 0;
                foreach (var i in messageCompleteIndex)
                {
                    // Each slice runs from the previous terminator's end to this one, so it holds
                    // the reply body plus its status line. Example: offsets 21 and 50 give slices
                    // 0 to 21 and 21 to 50.
                    var message = messageToProcess.Substring(index, i - index);

                    //Report Bad Status here. This should never happen in real world use, used only during debugging
                    if (message.Contains(BAD_STATUS))
                    {
                        // Error-status slices raise no ResponseReceived, so a request waiting on
                        // such a reply returns false only when its timeout ends.
                        ClassLogger.Warning("[{Device}] Bad Status: [{Message}]. Skipping Process ", this, message);
                        index = i;
                        continue;
                    }

                    //Report Command errors or incorrect messages
                    var messageContainsBadCommandError = message.Contains(BAD_COMMAND1) ||
                                                         message.Contains(BAD_COMMAND2) ||
                                                         message.Contains(BAD_COMMAND3);
                    if (messageContainsBadCommandError)
                    {
                        // Bad-command replies are not parsed; a synthetic API STATUS of ERROR is
                        // raised so the waiting request finds no SUCCESS and returns false at
                        // once.
                        ResponseReceived?.Invoke(this, new Dictionary<string, Dictionary<string, string>>
                            {{"API", new Dictionary<string, string> {{"STATUS", "ERROR"}}}});
                        index = i;
                        continue;
                    }

                    var success = message.Contains(COMMAND_SUCCESS) || message.Contains(QUERY_SUCCESS) ||
                                    message.Contains(QUERY_KEY_SUCCESS);
                    //// identify Complete Responses and Parse

                    if (success)
                    {
                        ClassLogger.Debug("[{Device}]: Found Complete Message. Processing", this);
                        // Parse updates state before raising ResponseReceived, so change events
                        // fire before the waiting request completes.
                        Parse(message);
                    }
                    else
                    {
                        // Text that matches no success or error status still advances index below,
                        // so it is removed with the rest.
                        ClassLogger.Warning("[{Device}] Unexpected Response: [{Message}]. Skipping Process ", this,
                            message);
                    }

                    index = i;
                }

                //Remove the messages we just processed
                //Last index should be the length of the buffer not the last commands end. Remove everything. Clear Buffer
                if (index >= _buffer.Length) index = _buffer.Length;
                // Only the processed prefix is removed; bytes appended after the snapshot stay.
                // The cap on the line above covers another thread having shrunk the buffer
                // meanwhile.
                _buffer.Remove(0, index);

                //Stop the reset buffer timer if the buffer is empty. Log out
                var bufferLen = _buffer.Length;
                if (bufferLen <= 0)
                {
                    // An empty buffer needs no reset, so the timer restarted above is stopped.
                    _resetBufferTimer.Stop();
                }

                if (bufferLen > 0)
                {
                    ClassLogger.Debug("[{Device}]: Buffer not empty. Waiting for more", this);
                }
               
                // The size check runs again for any unterminated remainder left after the
                // processed prefix was removed.
                CheckBufferSize();
            }
        }

        /// <summary>
        /// Take the body string of a command and parse it into bits. An API command looks like `CMD=API&arg1=value&arg2=value`  where arg is short for argument
        /// </summary>
        /// <param name="messageToProcess"></param>
        private void Parse(string messageToProcess)
        {
            // Parse is reached only with slices that contain one of the success terminators.
            if (string.IsNullOrWhiteSpace(messageToProcess)) return;
            var dict = new Dictionary<string, Dictionary<string, string>>();

            // Example: UNIT.ID=ALL&VIDEO.OSD_TEXT=Hi&CMD=END&API.STATUS=SUCCESS plus newline gives
            // UNIT/ID=ALL, VIDEO/OSD_TEXT=Hi and API/STATUS=SUCCESS with its newline; CMD=END is
            // skipped for lacking a dot.
            foreach (var cmd in messageToProcess.Split('&'))
            {
                var keyValue = cmd.Split('=');
                // Pairs whose value itself contains '=' split into more than two parts and are
                // dropped, as are keys without a dot.
                if (keyValue.Length != 2 || !keyValue[0].Contains('.')) continue;
                // Only the key is upper-cased; values keep their case and any trailing newline.
                var prop = keyValue[0].ToUpper();
                var tokens = prop.Split('.');

                var key = tokens[0];
                // Only the first two dotted parts are used, so A.B.C=1 is stored under group A and
                // subkey B.
                var subKey = tokens[1];
                var value = keyValue[1];

                if (!dict.ContainsKey(key))
                {
                    dict.Add(key, new Dictionary<string, string>());
                }

                // A repeated key overwrites the earlier value, so the last occurrence in the
                // message wins.
                dict[key][subKey] = value;
            }

            //Process Query Status or Video Timing Queries
            if (dict.TryGetValue("QUERY", out var queries))
            {
                //QUERY.ALL. Typically from Polling updates
                if (queries.TryGetValue("ALL", out _))
                {
                    // Handlers run in this fixed order, so subscribers receive StreamChanged
                    // before VideoWallChanged, VideoChanged and DeviceChanged from the same reply.
                    if (dict.TryGetValue("STREAM", out var stream)) ProcessStream(stream);
                    if (dict.TryGetValue("VW", out var vw)) ProcessVideoWall(vw);
                    if (dict.TryGetValue("VIDEO", out var video)) ProcessVideo(video);
                    if (dict.TryGetValue("UNIT", out var unit))
                    {
                        // The UNIT group carries both device and GPIO keys, so it goes to both
                        // handlers.
                        ProcessDevice(unit);
                        ProcessGpio(unit);
                    }

                    if (dict.TryGetValue("IP", out var ip)) ProcessIp(ip);
                    if (dict.TryGetValue("IR", out var ir)) ProcessIr(ir);
                    if (dict.TryGetValue("GPIO", out var gpio)) ProcessGpio(gpio);
                    if (dict.TryGetValue("AUDIO", out var audio)) ProcessAudio(audio);
                    if (dict.TryGetValue("USB", out var usb)) ProcessUsb(usb);
                }

                // QUERY.VIDEO_TIMING=TRUE. Typically from Polling updates
                if (queries.TryGetValue("VIDEO_TIMING", out _))
                {
                    // Video timing reuses the VIDEO group; ProcessVideoTiming reads only its
                    // TIMING entry.
                    if (dict.TryGetValue("VIDEO", out var videoTiming)) ProcessVideoTiming(videoTiming);
                }

                //QUERY.AUDIO_INFO=TRUE. Typically from Polling updates
                if (queries.TryGetValue("AUDIO_INFO", out _))
                {
                    if (dict.TryGetValue("AUDIO", out var audioInfo))
                    {
                        // Only the INFO entry of the AUDIO group is passed on, as a raw string.
                        if (audioInfo.TryGetValue("INFO", out var info)) ProcessAudioInfo(info);
                    }
                }
            }

            //Explicitly check for query GPIO commands responses.
            if (dict.TryGetValue("API", out var status) && status.TryGetValue("STATUS", out var apiStatus) &&
                apiStatus == "SUCCESS_QUERY_KEY\n")
            {
                // The comparison includes the newline because values keep it; this branch handles
                // the reply to the GPIO timer's key query.
                if (dict.TryGetValue("UNIT", out var gpio)) ProcessGpio(gpio);
            }

            // Acknowledgements are raised after all state processing. Each slice ends at one
            // terminator and none of the three success texts contains another, so a slice raises
            // ResponseReceived once.
            if (messageToProcess.Contains(QUERY_SUCCESS))
            {
                ClassLogger.Debug("[{Device}]: Received Query Acknowledgement", this);
                ResponseReceived?.Invoke(this, dict);
            }


            if (messageToProcess.Contains(COMMAND_SUCCESS))
            {
                ClassLogger.Debug("[{Device}]: Received Command Acknowledgement", this);
                ResponseReceived?.Invoke(this, dict);
            }

            if (messageToProcess.Contains(QUERY_KEY_SUCCESS))
            {
                ClassLogger.Debug("[{Device}]: Received Query Key Acknowledgement", this);
                ResponseReceived?.Invoke(this, dict);
            }

            
        }
        #endregion
    }
}
