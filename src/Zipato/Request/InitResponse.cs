namespace ZipaTenant.Zipato.Request
{
    /// <summary>
    /// The answer to user/init: the session id and the nonce that the login token is made from.
    /// </summary>
    public class InitResponse
    {
        public bool Success { get; set; }
        public string JSessionId { get; set; }
        public string Nonce { get; set; }
    }
}
