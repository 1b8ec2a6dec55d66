/*
 * Implements the driver's public control commands for the unit. Each method first checks local
 * preconditions against cached state (encoder role, IR, USB or video wall enabled flags, address
 * format) and refuses with false before anything is sent. It then builds one CMD=START…CMD=END
 * string and sends it through SendCommandMessage, which serializes it with the polling queries and
 * waits up to 3 seconds for an acknowledgement. On success, when polling is on, the next poll is
 * left to read the new state back; when polling is off, most methods write the expected values
 * into the state objects themselves and raise the matching change events.
 */
using System;
using System.Threading.Tasks;

namespace RalveLin
{
    public partial class VisionarySolutionsSeries5Driver
    {
        /// <summary>
        /// Send a CEC command the device
        /// </summary>
        /// <param name="cecCommand"></param>
        public async Task<bool> SendCecCommand(string cecCommand)
        {
            // The encoder check reads the cached Device state, which is filled from QUERY.ALL
            // replies; the command is refused locally without touching the connection.
            if (Device.IsEncoder)
            {
                ClassLogger.Warning("[{Device}]: Unit is an Encoder. CEC command was not sent", this);
                return false;
            }

            // The value returned by Truncate(100), not the raw argument, is what gets sent and
            // logged, so the log shows exactly what went into the command string.
            var cleanedText = cecCommand.Truncate(100);
            // SendCommandMessage returns false on a 3 second timeout, an error status, a send
            // exception, or when the driver is unregistered or being cancelled.
            var messageSent = await SendCommandMessage(
                $"CMD=START&UNIT.ID=ALL&VIDEO.SEND_CEC_GENERIC={cleanedText}&CMD=END");
            if (messageSent == false)
            {
                ClassLogger.Warning("[{Device}]: Failed to send CEC command [{CecCommand}] ", this, cleanedText);
            }
            else
            {
                ClassLogger.Information("[{Device}]: Sent CEC command [{CecCommand}] ", this, cleanedText);
            }

            // The caller gets the acknowledgement result; a CEC command changes no cached state.
            return messageSent;
        }

        /// <summary>
        /// Set the OSD Text on the display
        /// </summary>
        /// <param name="osdText"></param>
        public async Task<bool> SetOsdText(string osdText)
        {
            if (Device.IsEncoder)
            {
                ClassLogger.Warning("[{Device}]: Unit is an Encoder. OSD was not set", this);
                return false;
            }

            // As with CEC, the text returned by Truncate(100) is what is sent, logged and, when
            // clearing, stored.
            var cleanedText = osdText.Truncate(100);
            var messageSent = await SendCommandMessage(
                $"CMD=START&UNIT.ID=ALL&VIDEO.OSD_TEXT={cleanedText}&CMD=END");
            if (messageSent == false)
            {
                ClassLogger.Warning("[{Device}]: Failed to Set On Screen Display Text to {OsdText}", this,
                    cleanedText);
                return messageSent;
            }

            // Only clearing the text updates Video.OsdText and raises VideoChanged here, and it
            // does so whether or not polling is on; a non-empty text is logged but the cached
            // OsdText is not changed by this method.
            if (string.IsNullOrWhiteSpace(cleanedText))
            {
                ClassLogger.Information("[{Device}]: Clearing OSD Text", this);
                Video.OsdText = cleanedText;
                SendVideoUpdate();
            }
            else
            {
                ClassLogger.Information("[{Device}]: Set On Screen Display Text to {OsdText}", this, cleanedText);
            }

            return messageSent;
        }

        /// <summary>
        /// Send an Ir message
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task<bool> SendIr(string message)
        {
            // IR sending is gated on the cached Ir.Enabled flag, which ProcessIr updates from the
            // IR group of QUERY.ALL replies.
            if (!Ir.Enabled)
            {
                ClassLogger.Warning("[{Device}]: IR is not enabled, message not set", this);
                return false;
            }

            // The message is inserted as given, with no truncation, unlike the CEC and OSD text.
            var messageSent =
                await SendCommandMessage($"CMD=START&UNIT.ID=ALL&UNIT.IR_SEND={message}&CMD=END");
            if (!messageSent)
            {
                ClassLogger.Warning("[{Device}]: Failed to send IR message [{Message}]", this, message);
            }
            else
            {
                ClassLogger.Information("[{Device}]: Sent IR message [{Message}]", this, message);
            }

            return messageSent;
        }

        /// <summary>
        /// Set Gpio output to given state on or off
        /// </summary>
        /// <param name="number"></param>
        /// <param name="state"></param>
        public async Task<bool> SetGpioOut(uint number, bool state)
        {
            // The IR check runs before the range check, so output 2 with IR enabled is refused
            // with the IR warning. Example: number 3 with IR enabled skips this check and fails
            // the range check below; number 2 with IR disabled passes both.
            if (Ir.Enabled && number == 2)
            {
                ClassLogger.Warning("[{Device}]: IR is enabled, GPIO out 2 is disabled. GPIO was not set", this);
                return false;
            }

            if (number < 1 || number > 2)
            {
                ClassLogger.Warning("[{Device}]: GPIO number must be between 1 and 2. GPIO was not set", this);
                return false;
            }

            // bool.ToString() gives True or False, upper-cased to TRUE or FALSE. Example:
            // SetGpioOut(1, true) sends UNIT.GPIO_OUT1=TRUE.
            var stateString = state.ToString().ToUpper();
            var messageSent = await SendCommandMessage(
                $"CMD=START&UNIT.ID=ALL&UNIT.GPIO_OUT{number}={stateString}&CMD=END");
            if (!messageSent)
            {
                ClassLogger.Warning("[{Device}]: Failed to send GPIO {Number}", this, number);
            }
            else
            {
                ClassLogger.Information("[{Device}]: Sent GPIO {Number} to {State}", this, number, stateString);
            }

            return messageSent;
        }

        /// <summary>
        /// Set Stream Host address. Video, Audio, Video and Audio is set to the same address
        /// If empty the video output mode is set to the diagnostic setting
        /// </summary>
        /// <param name="ipAddress"></param>
        public async Task<bool> SetHostIpAddress(string ipAddress)
        {
            // Encoders cannot take a stream host, so the request is refused before any address
            // handling.
            if (Device.IsEncoder)
            {
                ClassLogger.Warning("[{Device}]: Unit is an Encoder. Host was not set", this);
                return false;
            }

            // A blank or whitespace address does not clear the host; it switches VIDEO.OUTPUT to
            // VideoOutputWhenNoEncoder instead, using the upper-cased enum name (VideoOutput.Off
            // gives OFF).
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                ClassLogger.Information(
                    "[{Device}]: Setting Host to an empty IP Address. Setting Video Output mode to {VideoOutputWhenBlankStream} instead",
                    this, VideoOutputWhenNoEncoder);

                var messageSent = await SendCommandMessage(
                    $"CMD=START&UNIT.ID=ALL&VIDEO.OUTPUT={VideoOutputWhenNoEncoder.ToString().ToUpper()}&CMD=END");

                if (!messageSent)
                {
                    ClassLogger.Warning(
                        "[{Device}]: Failed to Set Video Output mode to {VideoOutputWhenBlankStream}", this,
                        VideoOutputWhenNoEncoder);
                    return messageSent;
                }

                // With polling off nothing would read the new state back, so the expected result
                // is written locally: timing zeroed, signal type emptied and signal marked absent,
                // then VideoTimingChanged and VideoChanged raised in that order.
                if (!IsPolling)
                {
                    ClassLogger.Information(
                        "[{Device}]: Faking Set Video Output mode to {VideoOutputWhenBlankStream}", this,
                        VideoOutputWhenNoEncoder);

                    //fake tell everyone the refresh rate went to 0
                    VideoTiming.RefreshRate = 0;
                    VideoTiming.HorizontalResolution = 0;
                    VideoTiming.VerticalResolution = 0;
                    VideoTiming.SignalType = "";
                    VideoTiming.VideoSignalPresent = false;

                    SendVideoTimingUpdate();

                    //Send update for video output
                    Video.Output = VideoOutputWhenNoEncoder;
                    SendVideoUpdate();
                }
                else
                {
                    ClassLogger.Information("[{Device}]: Set Video Output mode to {VideoOutputWhenBlankStream}", this,
                        VideoOutputWhenNoEncoder);
                }

                return messageSent;
            }

            // Address validation happens only after the blank case, so a blank string never
            // reaches IsNotValidIpAddress.
            if (ipAddress.IsNotValidIpAddress())
            {
                ClassLogger.Warning("[{Device}]: Invalid IPv4 Address {IpAddress}", this, ipAddress);
                return false;
            }

            // STREAM.HOST and STREAM.CONNECT=TRUE travel in one message, so a single
            // acknowledgement covers both.
            var ipResult =
                await SendCommandMessage(
                    $"CMD=START&UNIT.ID=ALL&STREAM.HOST={ipAddress}&STREAM.CONNECT=TRUE&CMD=END");
            if (!ipResult)
            {
                ClassLogger.Warning("[{Device}]: Failed to Set Host IP Address to {IpAddress}", this, ipAddress);
                return ipResult;
            }

            //expectation is that we want to connect to the server given
            if (!IsPolling)
            {
                // Without polling, Video.Output is set to Normal and Stream.Host to the new
                // address, raising VideoChanged then StreamChanged, so subscribers see the switch
                // at once.
                ClassLogger.Information("[{Device}]: Faking Set Host IP Address to {IpAddress}", this, ipAddress);
                //fake tell everyone the video format changed
                //Send update for video output
                Video.Output = VideoOutput.Normal;
                SendVideoUpdate();

                //fake tell everyone the stream host address changed
                Stream.Host = ipAddress;
                SendStreamUpdate();
            }
            else
            {
                ClassLogger.Information("[{Device}]: Set Host IP Address to {IpAddress}", this, ipAddress);
            }

            return ipResult;
        }

        /// <summary>
        /// Set Stream Host Audio address. 
        /// If empty will mute audio over the network stream
        /// </summary>
        /// <param name="ipAddress"></param>
        public async Task<bool> SetHostAudioIpAddress(string ipAddress)
        {
            // A blank audio host mutes both the DAC and HDMI outputs instead of clearing the
            // address; there is no encoder check in this method.
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                ClassLogger.Information(
                    "[{Device}]: Setting Host Audio to an empty IP Address. Muting Audio instead. ", this);

                var messageSent = await SendCommandMessage(
                    "CMD=START&UNIT.ID=ALL&AUDIO.DAC_MUTE=TRUE&AUDIO.HDMI_MUTE=TRUE&CMD=END");
                if (!messageSent)
                {
                    ClassLogger.Warning("[{Device}]: Failed to Mute Audio", this);
                    return messageSent;
                }

                if (!IsPolling)
                {
                    // Only the combined Audio.Mute flag is set locally; DacMute and the other
                    // audio fields keep their cached values until a poll refreshes them.
                    ClassLogger.Information("[{Device}]: Faking Muted Audio", this);

                    //fake tell everyone the audio is muted
                    Audio.Mute = true;
                    SendAudioUpdate();
                }
                else
                {
                    ClassLogger.Information("[{Device}]: Muted Audio", this);
                }

                return messageSent;
            }

            if (ipAddress.IsNotValidIpAddress())
            {
                ClassLogger.Warning("[{Device}]: Invalid IPv4 Address {IpAddress}", this, ipAddress);
                return false;
            }

            // The non-blank path unmutes both outputs in the same message that sets
            // STREAM.HOST_AUDIO, undoing a mute left by an earlier blank address.
            var ipResult =
                await SendCommandMessage(
                    $"CMD=START&UNIT.ID=ALL&AUDIO.DAC_MUTE=FALSE&AUDIO.HDMI_MUTE=FALSE&STREAM.HOST_AUDIO={ipAddress}&STREAM.CONNECT=AUDIO&CMD=END");
            if (!ipResult)
            {
                ClassLogger.Warning("[{Device}]: Failed to Set Host Audio IP Address to {IpAddress}", this,
                    ipAddress);
                return ipResult;
            }

            if (!IsPolling)
            {
                // Without polling, StreamChanged is raised before AudioChanged, and Audio.Mute is
                // cleared to match the unmute sent above.
                ClassLogger.Information("[{Device}]: Faking Set Host Audio IP Address to {IpAddress}", this,
                    ipAddress);
                //fake tell everyone the stream host address changed
                Stream.HostAudio = ipAddress;
                SendStreamUpdate();

                //fake tell everyone audio is unmuted
                Audio.Mute = false;
                SendAudioUpdate();
            }
            else
            {
                ClassLogger.Information("[{Device}]: Set Host Audio IP Address to {IpAddress}", this, ipAddress);
            }

            return ipResult;
        }

        /// <summary>
        /// Set Stream USB host and connect it.
        /// If Usb Enabled is false, then we have to skip this
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public async Task<bool> SetHostUsbIpAddress(string ipAddress)
        {
            // USB hosting is gated on the cached Usb.Enabled flag, which ProcessUsb updates from
            // the USB group of QUERY.ALL replies.
            if (!Usb.Enabled)
            {
                ClassLogger.Warning("[{Device}]: USB is not enabled. Host message was not sent", this);
                return false;
            }

            if (string.IsNullOrWhiteSpace(ipAddress)) ipAddress = "1.1.1.1";

            if (ipAddress.IsNotValidIpAddress())
            {
                ClassLogger.Warning("[{Device}]: Invalid IPv4 Address {IpAddress}", this, ipAddress);
                return false;
            }

            var ipResult =
                await SendCommandMessage(
                    $"CMD=START&UNIT.ID=ALL&STREAM.HOST_USB={ipAddress}&STREAM.CONNECT=USB&CMD=END");
            if (!ipResult)
            {
                ClassLogger.Warning("[{Device}]: Failed to Set Host USB IP Address to {IpAddress}", this,
                    ipAddress);
                return ipResult;
            }

            if (!IsPolling)
            {
                // Without polling, only Stream.HostUsb is updated and StreamChanged raised.
                ClassLogger.Information("[{Device}]: Faking Set Host USB IP Address to {IpAddress}", this, ipAddress);
                //fake tell everyone the stream host address changed
                Stream.HostUsb = ipAddress;
                SendStreamUpdate();
            }
            else
            {
                ClassLogger.Information("[{Device}]: Set Host USB IP Address to {IpAddress}", this, ipAddress);
            }

            return ipResult;
        }

        /// <summary>
        /// Set Stream Host Video address. 
        /// If empty will set to the diagnostic setting
        /// </summary>
        /// <param name="ipAddress"></param>
        public async Task<bool> SetHostVideoIpAddress(string ipAddress)
        {
            // Same blank-address fallback as SetHostIpAddress, but this method has no encoder
            // check, so the VIDEO.OUTPUT command is sent whatever the cached role.
            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                ClassLogger.Information(
                    "[{Device}]: Setting Host Video to an empty IP Address. Setting Video Output mode to {VideoOutputWhenBlankStream} instead", this,
                    VideoOutputWhenNoEncoder);

                var messageSent = await SendCommandMessage(
                    $"CMD=START&UNIT.ID=ALL&VIDEO.OUTPUT={VideoOutputWhenNoEncoder.ToString().ToUpper()}&CMD=END");
                if (!messageSent)
                {
                    ClassLogger.Warning("[{Device}]: Failed to Set Video Output mode to {VideoOutputWhenBlankStream}", this,
                        VideoOutputWhenNoEncoder);
                    return messageSent;
                }

                if (!IsPolling)
                {
                    // The locally written result matches SetHostIpAddress's blank case: timing
                    // cleared, then Video.Output set, with VideoTimingChanged raised before
                    // VideoChanged.
                    ClassLogger.Information("[{Device}]: Faking Set Video Output mode to {VideoOutputWhenBlankStream}", this,
                        VideoOutputWhenNoEncoder);
                    //fake tell everyone the refresh rate went to 0
                    VideoTiming.RefreshRate = 0;
                    VideoTiming.HorizontalResolution = 0;
                    VideoTiming.VerticalResolution = 0;
                    VideoTiming.SignalType = "";
                    VideoTiming.VideoSignalPresent = false;

                    SendVideoTimingUpdate();

                    //Send update for video output
                    Video.Output = VideoOutputWhenNoEncoder;
                    SendVideoUpdate();
                }
                else
                {
                    ClassLogger.Information("[{Device}]: Set Video Output mode to {VideoOutputWhenBlankStream}", this,
                        VideoOutputWhenNoEncoder);
                }

                return messageSent;
            }

            if (ipAddress.IsNotValidIpAddress())
            {
                ClassLogger.Warning("[{Device}]: Invalid IPv4 Address {IpAddress}", this, ipAddress);
                return false;
            }

            // The video-only variant uses STREAM.HOST_VIDEO with STREAM.CONNECT=VIDEO, where
            // SetHostIpAddress uses STREAM.HOST with STREAM.CONNECT=TRUE.
            var ipResult =
                await SendCommandMessage(
                    $"CMD=START&UNIT.ID=ALL&STREAM.HOST_VIDEO={ipAddress}&STREAM.CONNECT=VIDEO&CMD=END");
            if (!ipResult)
            {
                ClassLogger.Warning("[{Device}]: Failed to Set Host Video IP Address to {IpAddress}", this,
                    ipAddress);
                return ipResult;
            }

            if (!IsPolling)
            {
                // Without polling, Video.Output becomes Normal and Stream.HostVideo the new
                // address, raising VideoChanged then StreamChanged.
                ClassLogger.Information("[{Device}]: Faking Set Host Video IP Address to {IpAddress}", this,
                    ipAddress);
                //fake tell everyone the video format changed
                Video.Output = VideoOutput.Normal;
                SendVideoUpdate();

                //fake tell everyone the stream host address changed
                Stream.HostVideo = ipAddress;
                SendStreamUpdate();
            }
            else
            {
                ClassLogger.Information("[{Device}]: Set Host Video IP Address to {IpAddress}", this, ipAddress);
            }

            return ipResult;
        }

        /// <summary>
        /// Activate a video wall with the given properties.
        /// </summary>
        /// <param name="maxColumns"></param>
        /// <param name="maxRows"></param>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public async Task<bool> ActivateVideoWall(ushort maxColumns, ushort maxRows, ushort column, ushort row)
        {
            // Both gates read cached state: the encoder role from Device and the enabled flag from
            // VideoWall; either being false refuses the request before clamping.
            if (Device.IsEncoder)
            {
                ClassLogger.Warning("[{Device}]: Unit is an Encoder. Video Wall was not activate", this);
                return false;
            }

            if (!VideoWall.Enabled)
            {
                ClassLogger.Warning(
                    "[{Device}]: Video Wall is not enabled in the Web Configuration. Message was not sent", this);
                return false;
            }

            // Each value is forced into 1..16 independently. Example: ActivateVideoWall(0, 20, 3,
            // 3) sends MAX_ROWS=16, MAX_COLUMNS=1, ROW=3, COLUMN=3.
            maxColumns = Clamp(maxColumns, 1, 16);
            maxRows = Clamp(maxRows, 1, 16);
            column = Clamp(column, 1, 16);
            row = Clamp(row, 1, 16);

            //Verify everything is between 1 and 16 (per spec)

            var messageSent = await SendCommandMessage(
                "CMD=START&UNIT.ID=ALL" +
                $"&VW.MAX_ROWS={maxRows}" +
                $"&VW.MAX_COLUMNS={maxColumns}" +
                $"&VW.ROW={row}" +
                $"&VW.COLUMN={column}&VW.ACTIVE=TRUE&CMD=END");
            if (!messageSent)
            {
                ClassLogger.Warning(
                    "[{Device}]: Failed to Set Video Wall to Max Columns:{MaxColumns} Max Rows:{MaxRows} Column:{Column} Row:{Row}",
                    this, maxColumns, maxRows, column, row);
                return messageSent;
            }

            if (!IsPolling)
            {
                // Without polling, the clamped values, not the caller's originals, are stored
                // along with Active=true, and VideoWallChanged is raised once after all five
                // fields are set.
                ClassLogger.Information(
                    "[{Device}]: Manually Set Video Wall to Max Columns:{MaxColumns} Max Rows:{MaxRows} Column:{Column} Row:{Row}",
                    this, maxColumns, maxRows, column, row);
                VideoWall.Active = true;
                VideoWall.MaxColumns = maxColumns;
                VideoWall.MaxRows = maxRows;
                VideoWall.Column = column;
                VideoWall.Row = row;
                SendVideoWallUpdate();
            }
            else
            {
                ClassLogger.Information(
                    "[{Device}]: Video Wall command sent to device. Polling will update Video Wall to Max Columns:{MaxColumns} Max Rows:{MaxRows} Column:{Column} Row:{Row}",
                    this, maxColumns, maxRows, column, row);
            }

            return messageSent;
        }

        /// <summary>
        /// Deactivates the Video wall by setting Video Wall Active to False and setting Columns and Rows to 1
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DeactivateVideoWall()
        {
            if (Device.IsEncoder)
            {
                ClassLogger.Warning("[{Device}]: Unit is an Encoder. Video Wall was not deactivated", this);
                return false;
            }

            if (!VideoWall.Enabled)
            {
                ClassLogger.Warning(
                    "[{Device}]: Video Wall is not enabled in the Web Configuration. Message was not sent", this);
                return false;
            }

            // Deactivation sends fixed values: a 1x1 wall at position 1,1 with VW.ACTIVE=FALSE.
            var messageSent = await SendCommandMessage(
                "CMD=START&UNIT.ID=ALL&VW.MAX_ROWS=1&VW.MAX_COLUMNS=1&VW.ROW=1&VW.COLUMN=1&VW.ACTIVE=FALSE&CMD=END");
            // Unlike the other setters, the local video wall state is reset and VideoWallChanged
            // raised whenever the send succeeds, whether or not polling is on.
            if (messageSent)
            {
                ClassLogger.Information("[{Device}]: Deactivating Video Wall", this);
                VideoWall.Active = false;
                VideoWall.MaxColumns = 1;
                VideoWall.MaxRows = 1;
                VideoWall.Column = 1;
                VideoWall.Row = 1;
                SendVideoWallUpdate();
            }
            else
            {
                ClassLogger.Warning("[{Device}]: Failed to Deactivating Video Wall", this);
            }

            return messageSent;
        }

        /// <summary>
        /// Inclusive bounds. Example with min 1 and max 16: 0 gives 1, 17 gives 16, 5 stays 5.
        /// </summary>
        private ushort Clamp(ushort value, ushort min, ushort max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
    }
}
