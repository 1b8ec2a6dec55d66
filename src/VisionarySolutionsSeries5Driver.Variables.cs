using System.Timers;

namespace RalveLin
{
    public partial class VisionarySolutionsSeries5Driver
    {
        /// <summary>
        /// Polling Time of Status polls
        /// </summary>
        private const int STATUS_POLL_TIME = 5000;

        /// <summary>
        /// Polling Time of Video Timing polls
        /// </summary>
        private const int VIDEO_TIMING_POLL_TIME = 2000;

        /// <summary>
        /// Polling Time of Audio Info polls
        /// </summary>
        private const int AUDIO_INFO_POLL_TIME = 4000;

        /// <summary>
        /// Poll time to check GPIO state
        /// </summary>
        private const int GPIO_POLL_TIME = 4000;

        #region Responses

        /// <summary>
        /// Each reply ends with one of these. The trailing newline is part of the match, so a reply
        /// is complete only after its newline arrives.
        /// </summary>
        private const string BAD_STATUS = "API.STATUS=ERROR:-1\n";
        private const string BAD_COMMAND1 = "API.STATUS=BAD_COMMAND\n";
        private const string BAD_COMMAND2 = "&API=No valid CMD=END found.\n";
        /// <summary>
        /// The leading '&amp;' also means these patterns match only where the status follows
        /// another field.
        /// </summary>
        private const string BAD_COMMAND3 = "&API.STATUS=NO_VALID_API_COMMAND\n";
        private const string QUERY_SUCCESS = "API.STATUS=SUCCESS_QUERY\n";
        private const string QUERY_KEY_SUCCESS = "API.STATUS=SUCCESS_QUERY_KEY\n";
        private const string COMMAND_SUCCESS = "&API.STATUS=SUCCESS\n";
        #endregion
    }
}
