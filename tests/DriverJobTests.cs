using System.Collections.Concurrent;
using Series5Unit;
using Xunit;

namespace RalveLin.Tests
{
    /// <summary>
    /// One test a job, each through the driver's public members on the unit stand-in.
    /// </summary>
    public class DriverJobTests
    {
        /// <summary>
        /// The next event of a kind, within a bound.
        /// </summary>
        internal static Task<T> Next<T>(Action<EventHandler<T>> subscribe, int seconds = 10)
        {
            // RunContinuationsAsynchronously queues the awaiting test code instead of running it
            // inside TrySetResult, so the driver's event raise returns before the test continues.
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Only the first event is kept, because later TrySetResult calls do nothing. The
            // handler is never removed, so it stays attached for the driver's lifetime.
            subscribe((_, e) => result.TrySetResult(e));
            // Throws TimeoutException once the given seconds pass; the tests that expect no event
            // rely on this.
            return result.Task.WaitAsync(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// A driver registered on a unit with the given settings, once its snapshot is in.
        /// </summary>
        private static async Task<(Series5UnitStandIn Unit, VisionarySolutionsSeries5Driver Driver)> Registered(
            params (string Key, string Value)[] settings)
        {
            var unit = new Series5UnitStandIn();
            // The settings are overwritten before the driver exists, so the driver's first query
            // at register time already sees them.
            foreach (var (key, value) in settings) unit.Settings[key] = value;
            var driver = new VisionarySolutionsSeries5Driver(unit);
            // Subscribed before Register, because the stub answers inside SendAsync and the event
            // could be raised during Register itself.
            var snapshot = Next<AudioInfoEventArgs>(h => driver.AudioInfoChanged += h);
            driver.Register();
            await snapshot;
            return (unit, driver);
        }

        [Fact]
        public async Task Register_RaisesEachStateEventOnceWithTheUnitsValues()
        {
            var driver = new VisionarySolutionsSeries5Driver(new Series5UnitStandIn());
            // Keyed by the event-args type name. Each list collects every raising of that type, so
            // Assert.Single can catch an event raised twice.
            var seen = new ConcurrentDictionary<string, List<EventArgs>>();
            void Track<T>(Action<EventHandler<T>> subscribe) where T : EventArgs =>
                subscribe((_, e) => seen.GetOrAdd(typeof(T).Name, _ => new List<EventArgs>()).Add(e));
            Track<DeviceEventArgs>(h => driver.DeviceChanged += h);
            Track<IpEventArgs>(h => driver.IpChanged += h);
            Track<StreamEventArgs>(h => driver.StreamChanged += h);
            Track<VideoEventArgs>(h => driver.VideoChanged += h);
            Track<VideoWallEventArgs>(h => driver.VideoWallChanged += h);
            Track<GpioEventArgs>(h => driver.GpioChanged += h);
            Track<IrEventArgs>(h => driver.IrChanged += h);
            Track<AudioEventArgs>(h => driver.AudioChanged += h);
            Track<UsbEventArgs>(h => driver.UsbChanged += h);
            Track<VideoTimingEventArgs>(h => driver.VideoTimingChanged += h);
            Track<AudioInfoEventArgs>(h => driver.AudioInfoChanged += h);
            // A separate subscription used only to know when to stop waiting; it completes on the
            // first AudioInfo event.
            var audioInfo = Next<AudioInfoEventArgs>(h => driver.AudioInfoChanged += h);

            driver.Register();
            await audioInfo;

            // Eleven keys means every tracked event type fired before the awaited AudioInfo event
            // completed the wait.
            Assert.Equal(11, seen.Count);
            Assert.All(seen.Values, events => Assert.Single(events));
            Assert.Equal("D5100", ((DeviceEventArgs)seen["DeviceEventArgs"][0]).Model);
            Assert.Equal("127.0.0.21", ((IpEventArgs)seen["IpEventArgs"][0]).Address);
            Assert.Equal(StreamMode.Multicast, ((StreamEventArgs)seen["StreamEventArgs"][0]).Mode);
            Assert.Equal(VideoFormat.Auto, ((VideoEventArgs)seen["VideoEventArgs"][0]).Format);
            Assert.Equal(VideoWallStretch.Fit, ((VideoWallEventArgs)seen["VideoWallEventArgs"][0]).Stretch);
            Assert.True(((GpioEventArgs)seen["GpioEventArgs"][0]).GpioIn1);
            Assert.True(((IrEventArgs)seen["IrEventArgs"][0]).Enabled);
            Assert.Equal(80u, ((AudioEventArgs)seen["AudioEventArgs"][0]).Volume);
            Assert.True(((UsbEventArgs)seen["UsbEventArgs"][0]).Enabled);
            var timing = (VideoTimingEventArgs)seen["VideoTimingEventArgs"][0];
            // The values 1920, 1080 and 60 come from the stub's VIDEO.TIMING table, and signal
            // present comes from a table having been parsed at all.
            Assert.Equal((1920, 1080, 60, true), (timing.HorizontalResolution, timing.VerticalResolution,
                timing.RefreshRate, timing.VideoSignalPresent));
            Assert.Equal("PCM", ((AudioInfoEventArgs)seen["AudioInfoEventArgs"][0]).Format);
        }

        [Fact]
        public async Task Polling_BringsUnitChangesToTheirEventsUntilDisabled()
        {
            var (unit, driver) = await Registered(("GPIO.ENABLED", "TRUE"));

            // The GPIO key poll runs while the unit reports GPIO enabled, with the status poll off.
            var gpio = Next<GpioEventArgs>(h => driver.GpioChanged += h);
            // Changed directly in the unit's table and not through the driver, so only polling can
            // turn it into an event.
            unit.Settings["UNIT.GPIO_IN2"] = "TRUE";
            Assert.True((await gpio).GpioIn2);

            // After EnablePolling, the volume change must reach AudioChanged within Next's default
            // ten seconds.
            driver.EnablePolling();
            var audio = Next<AudioEventArgs>(h => driver.AudioChanged += h);
            unit.Settings["AUDIO.VOLUME"] = "40";
            Assert.Equal(40u, (await audio).Volume);

            driver.DisablePolling();
            // The seven-second waits are the window in which no event may arrive; the test passes
            // only if both waits time out.
            var late = Next<AudioEventArgs>(h => driver.AudioChanged += h, 7);
            var lateGpio = Next<GpioEventArgs>(h => driver.GpioChanged += h, 7);
            unit.Settings["AUDIO.VOLUME"] = "20";
            unit.Settings["UNIT.GPIO_IN2"] = "FALSE";
            await Assert.ThrowsAsync<TimeoutException>(() => late);
            await Assert.ThrowsAsync<TimeoutException>(() => lateGpio);
        }

        [Fact]
        public async Task SendCecCommand_IsSentToADecoderAndRefusedByAnEncoder()
        {
            var (unit, driver) = await Registered();
            // The stub's default model, D5100, accepts the command. The second unit differs only
            // in UNIT.MODEL, so the refusal and the still-empty CEC key follow from the model
            // alone.
            Assert.True(await driver.SendCecCommand("40:04"));
            Assert.Equal("40:04", unit.Settings["VIDEO.SEND_CEC_GENERIC"]);

            var (encoder, encoderDriver) = await Registered(("UNIT.MODEL", "E5100"));
            Assert.False(await encoderDriver.SendCecCommand("40:04"));
            Assert.Equal("", encoder.Settings["VIDEO.SEND_CEC_GENERIC"]);
        }

        [Fact]
        public async Task SetOsdText_ReachesTheUnitAndABlankTextClearsItAtOnce()
        {
            var (unit, driver) = await Registered();
            Assert.True(await driver.SetOsdText("Lobby"));
            Assert.Equal("Lobby", unit.Settings["VIDEO.OSD_TEXT"]);

            var video = Next<VideoEventArgs>(h => driver.VideoChanged += h);
            // Whitespace-only text is expected to reach the unit as empty, with the following
            // VideoChanged event already showing the blank text.
            Assert.True(await driver.SetOsdText("  "));
            Assert.Equal("", (await video).OsdText);
            Assert.Equal("", unit.Settings["VIDEO.OSD_TEXT"]);
        }

        [Fact]
        public async Task SendIr_IsSentWhileIrIsEnabledOnly()
        {
            var (unit, driver) = await Registered();
            Assert.True(await driver.SendIr("0000 006D 0022"));
            Assert.Equal("0000 006D 0022", unit.Settings["UNIT.IR_SEND"]);

            var (irOff, irOffDriver) = await Registered(("IR.ENABLED", "FALSE"));
            // IR.ENABLED FALSE is the only difference, and the IR key on that unit stays empty.
            Assert.False(await irOffDriver.SendIr("0000 006D 0022"));
            Assert.Equal("", irOff.Settings["UNIT.IR_SEND"]);
        }

        [Fact]
        public async Task SetGpioOut_SetsOutputOneAndRefusesThreeAndTwoWhileIrIsEnabled()
        {
            var (unit, driver) = await Registered();
            Assert.True(await driver.SetGpioOut(1, true));
            Assert.Equal("TRUE", unit.Settings["UNIT.GPIO_OUT1"]);

            // Output 3 is refused outright. Output 2 is refused as well because the stub starts
            // with IR.ENABLED TRUE, and GPIO_OUT2 keeps FALSE.
            Assert.False(await driver.SetGpioOut(3, true));
            Assert.False(await driver.SetGpioOut(2, true));
            Assert.Equal("FALSE", unit.Settings["UNIT.GPIO_OUT2"]);
        }

        [Fact]
        public async Task SetHostIpAddress_SetsTheHostBlanksTheOutputAndRefusesAMistypedAddress()
        {
            var (unit, driver) = await Registered();
            // Both subscriptions are made before the call so that events raised during it are
            // caught.
            var stream = Next<StreamEventArgs>(h => driver.StreamChanged += h);
            var video = Next<VideoEventArgs>(h => driver.VideoChanged += h);
            Assert.True(await driver.SetHostIpAddress("127.0.0.12"));
            Assert.Equal("127.0.0.12", unit.Settings["STREAM.HOST"]);
            Assert.Equal("127.0.0.12", (await stream).Host);
            // Setting a real host is expected to leave the output Normal; the blank host that
            // follows is expected to set VIDEO.OUTPUT to OFF.
            Assert.Equal(VideoOutput.Normal, (await video).Output);

            Assert.True(await driver.SetHostIpAddress(""));
            Assert.Equal("OFF", unit.Settings["VIDEO.OUTPUT"]);

            // An octet above 255 is refused, and STREAM.HOST keeps the previous value, 127.0.0.12.
            Assert.False(await driver.SetHostIpAddress("127.0.0.300"));
            Assert.Equal("127.0.0.12", unit.Settings["STREAM.HOST"]);
        }

        [Fact]
        public async Task SetHostAudioIpAddress_SetsTheAudioHostAndUnmutesAndABlankOneMutes()
        {
            // Both mutes start TRUE, so the unmute caused by a real audio host can be seen.
            var (unit, driver) = await Registered(("AUDIO.DAC_MUTE", "TRUE"), ("AUDIO.HDMI_MUTE", "TRUE"));
            Assert.True(await driver.SetHostAudioIpAddress("127.0.0.13"));
            Assert.Equal("127.0.0.13", unit.Settings["STREAM.HOST_AUDIO"]);
            Assert.Equal(("FALSE", "FALSE"), (unit.Settings["AUDIO.DAC_MUTE"], unit.Settings["AUDIO.HDMI_MUTE"]));

            var audio = Next<AudioEventArgs>(h => driver.AudioChanged += h);
            Assert.True(await driver.SetHostAudioIpAddress(""));
            Assert.Equal(("TRUE", "TRUE"), (unit.Settings["AUDIO.DAC_MUTE"], unit.Settings["AUDIO.HDMI_MUTE"]));
            Assert.True((await audio).Mute);
        }

        [Fact]
        public async Task SetHostUsbIpAddress_IsRefusedWithoutUsbAndSendsThePlaceholderForABlankAddress()
        {
            var (usbOff, usbOffDriver) = await Registered(("USB.ENABLED", "FALSE"));
            // The refused call leaves STREAM.HOST_USB at the stub's preset value.
            Assert.False(await usbOffDriver.SetHostUsbIpAddress("127.0.0.14"));
            Assert.Equal("127.0.0.11", usbOff.Settings["STREAM.HOST_USB"]);

            var (unit, driver) = await Registered();
            // A blank address is expected to reach the unit as 1.1.1.1.
            Assert.True(await driver.SetHostUsbIpAddress(""));
            Assert.Equal("1.1.1.1", unit.Settings["STREAM.HOST_USB"]);
        }

        [Fact]
        public async Task SetHostVideoIpAddress_SetsTheVideoHost()
        {
            var (unit, driver) = await Registered();
            Assert.True(await driver.SetHostVideoIpAddress("127.0.0.15"));
            Assert.Equal("127.0.0.15", unit.Settings["STREAM.HOST_VIDEO"]);
        }

        [Fact]
        public async Task ActivateVideoWall_IsRefusedWhileDisabledAndSendsEachClampedValueToItsOwnKey()
        {
            var (_, disabledDriver) = await Registered();
            // VW.ENABLED keeps the stub's FALSE here, so activation is refused.
            Assert.False(await disabledDriver.ActivateVideoWall(2, 2, 1, 1));

            var (unit, driver) = await Registered(("VW.ENABLED", "TRUE"));
            // Clamping example: 20 columns becomes 16, 3 rows stays 3, column 0 becomes 1, and row
            // 2 stays 2, each stored under its own key.
            Assert.True(await driver.ActivateVideoWall(20, 3, 0, 2));
            Assert.Equal(("16", "3", "1", "2", "TRUE"), (unit.Settings["VW.MAX_COLUMNS"], unit.Settings["VW.MAX_ROWS"],
                unit.Settings["VW.COLUMN"], unit.Settings["VW.ROW"], unit.Settings["VW.ACTIVE"]));
        }

        [Fact]
        public async Task DeactivateVideoWall_ResetsTheWallToOneByOneInactive()
        {
            var (unit, driver) = await Registered(("VW.ENABLED", "TRUE"), ("VW.ACTIVE", "TRUE"),
                ("VW.MAX_ROWS", "2"), ("VW.ROW", "2"));
            var wall = Next<VideoWallEventArgs>(h => driver.VideoWallChanged += h);
            Assert.True(await driver.DeactivateVideoWall());

            var update = await wall;
            // MaxRows and Row are cast to int so the tuple compares equal to the literal ints.
            Assert.Equal((false, 1, 1), (update.Active, (int)update.MaxRows, (int)update.Row));
            Assert.Equal(("FALSE", "1", "1"), (unit.Settings["VW.ACTIVE"], unit.Settings["VW.MAX_ROWS"], unit.Settings["VW.ROW"]));
        }

        [Fact]
        public async Task Unregister_DisconnectsAndLaterCommandsFail()
        {
            var (unit, driver) = await Registered();
            driver.Unregister();

            // Unregister is expected to disconnect the unit. The stub's SendAsync then throws, and
            // the driver is expected to report the command as false.
            Assert.False(unit.IsConnected);
            Assert.False(await driver.SendCecCommand("40:04"));
        }
    }
}
