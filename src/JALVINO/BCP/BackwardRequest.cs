namespace JALVINO.BCP
{
    /// <summary>
    /// A call from the server to this client, sent as JSON in CallMessage content.
    /// </summary>
    public class BackwardRequest
    {
        public string Id { get; set; }
        public string ClientId { get; set; }
        /// <summary>
        /// A JSON array of service, operation and then arguments.
        /// </summary>
        public object RequestData { get; set; }
    }
}
