/*
 * Tests that feed raw reply text into a VisionarySolutionsSeries5Driver through RawLine and check
 * how it is parsed: split chunks are joined, two replies in one chunk are both handled, a "Not
 * Available" timing after a table reports no signal, and a command fails fast on BAD_COMMAND or
 * late when nothing answers. Each test builds its own line and driver with Registered, and RawLine
 * raises DataReceived synchronously.
 */
using Dorrorel_Core.Interfaces.Communications;
using Xunit;

namespace RalveLin.Tests
{
    /// <summary>
    /// The receive path, fed raw reply text that the unit stand-in never sends.
    /// </summary>
    public class ReceiveRuleTests
    {
        /// <summary>
        /// A test-local line: it answers each message with the chunks Reply gives, and never
        /// reports a connection change, so Register takes no snapshot.
        /// </summary>
        private class RawLine : IDorrorelCommunication
        {
            /// <summary>
            /// The default gives no chunks, so a sent command gets no answer; the no-reply test
            /// relies on this.
            /// </summary>
            public Func<string, string[]> Reply = _ => new string[0];

            public bool IsConnected => true;

            public event EventHandler<DataReceivedEventArgs> DataReceived;

            /// <summary>
            /// The empty accessors drop every handler, so this event can never be raised.
            /// </summary>
            public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged { add { } remove { } }

            public void Connect() { }

            public void Disconnect() { }

            public Task SendAsync(string message)
            {
                // Each chunk is raised on the caller's thread before SendAsync returns its
                // completed task.
                foreach (var chunk in Reply(message)) Feed(chunk);
                return Task.CompletedTask;
            }

            public void Feed(string chunk) => DataReceived?.Invoke(this, new DataReceivedEventArgs(chunk));
        }

        /// <summary>
        /// One full query reply: a multi-line VIDEO.TIMING value whose last line ends in \n, then
        /// the status line. The tests expect a vertical resolution of 720 from it.
        /// </summary>
        private const string Timing =
            "CMD=START&UNIT.ID=ALL&QUERY.VIDEO_TIMING=TRUE&VIDEO.TIMING=Horizontal Resolution: 1280\nVertical Resolution: 720\n&API.STATUS=SUCCESS_QUERY\n";

        private static (RawLine Line, VisionarySolutionsSeries5Driver Driver) Registered()
        {
            var line = new RawLine();
            var driver = new VisionarySolutionsSeries5Driver(line);
            driver.Register();
            return (line, driver);
        }

        [Fact]
        public async Task AReplySplitAcrossChunks_IsJoinedBeforeItResolvesTheCommand()
        {
            var (line, driver) = Registered();
            // The reply echoes the message and splits the status key across two chunks. True comes
            // back only if "&API.STA" and "TUS=SUCCESS\n" are joined before the status is read.
            line.Reply = message => new[] { message + "&API.STA", "TUS=SUCCESS\n" };

            Assert.True(await driver.SendCecCommand("40:04"));
        }

        [Fact]
        public async Task TwoRepliesInOneChunk_AreEachProcessed()
        {
            var (line, driver) = Registered();
            // Both waits are set up before Feed, because Feed raises the events at once.
            var timing = DriverJobTests.Next<VideoTimingEventArgs>(h => driver.VideoTimingChanged += h);
            var audioInfo = DriverJobTests.Next<AudioInfoEventArgs>(h => driver.AudioInfoChanged += h);

            line.Feed(Timing + "CMD=START&QUERY.AUDIO_INFO=TRUE&AUDIO.INFO=Format: AC3\n&API.STATUS=SUCCESS_QUERY\n");

            Assert.Equal(720, (await timing).VerticalResolution);
            Assert.Equal("AC3", (await audioInfo).Format);
        }

        [Fact]
        public async Task NotAvailableTimingAfterATable_ReportsNoSignal()
        {
            var (line, driver) = Registered();
            var table = DriverJobTests.Next<VideoTimingEventArgs>(h => driver.VideoTimingChanged += h);
            line.Feed(Timing);
            Assert.True((await table).VideoSignalPresent);

            // A second wait is made because the first one has already completed.
            var blank = DriverJobTests.Next<VideoTimingEventArgs>(h => driver.VideoTimingChanged += h);
            line.Feed("CMD=START&QUERY.VIDEO_TIMING=TRUE&VIDEO.TIMING=Not Available\n&API.STATUS=SUCCESS_QUERY\n");
            var update = await blank;
            Assert.Equal((false, 0), (update.VideoSignalPresent, update.HorizontalResolution));
        }

        [Fact]
        public async Task ABadCommandReply_FailsTheCommandWellBeforeTheTimeout()
        {
            var (line, driver) = Registered();
            line.Reply = _ => new[] { "API.STATUS=BAD_COMMAND\n" };
            var clock = System.Diagnostics.Stopwatch.StartNew();

            Assert.False(await driver.SendCecCommand("40:04"));
            // This 2-second bound sits below the 2.5-second minimum of the no-reply test, so the
            // failure comes from the reply and not from the timeout.
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(2));
        }

        [Fact]
        public async Task NoReply_FailsTheCommandAfterTheTimeout()
        {
            var (_, driver) = Registered();
            var clock = System.Diagnostics.Stopwatch.StartNew();

            Assert.False(await driver.SendCecCommand("40:04"));
            Assert.True(clock.Elapsed >= TimeSpan.FromSeconds(2.5));
        }
    }
}
