namespace JALVINO.BCP
{
    /// <summary>
    /// The reply to a BackwardRequest, sent gzip-compressed as a ZipBackMessage.
    /// </summary>
    public class BackwardResponse
    {
        /// <summary>
        /// The Id of the request this answers.
        /// </summary>
        public string ReplyId { get; set; }
        public string ClientId { get; set; }
        /// <summary>
        /// The JSON of the service's result.
        /// </summary>
        public string ResponseData { get; set; }
    }
}
