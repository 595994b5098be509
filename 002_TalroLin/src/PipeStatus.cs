namespace TalroLin
{
    /// <summary>
    ///     Responsible for keeping track of the IPC pipe lifecycle
    /// </summary>
    public enum PipeStatus
    {
        /// <summary>
        /// IPC object has been created
        /// </summary>
        Initializing,

        /// <summary>
        /// IPC is connecting to the host but has not authenticated yet
        /// </summary>
        Connecting,

        /// <summary>
        /// IPC Is connected but it is still authenticating
        /// </summary>
        Authenticating,

        /// <summary>
        /// IPC is connected and authenticated but has not sent an offer yet
        /// </summary>
        Connected,

        /// <summary>
        /// IPC is connected and authenticated and it has sent an offer successfully
        /// </summary>
        OfferSent,

        /// <summary>
        /// IPC got an error when sending the offer
        /// </summary>
        OfferSendFailed,

        /// <summary>
        /// IPC timed out waiting for an answer
        /// </summary>
        AnswerTimeout,

        /// <summary>
        /// The connection helper closed the forwarder for this pipe
        /// </summary>
        Disconnected
    }
}
