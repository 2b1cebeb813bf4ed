namespace ZipaTenant.Zipato.Request
{
    /// <summary>
    /// The answer to user/login; Error says why a login was refused.
    /// </summary>
    public class LoginResponse
    {
        public bool Success { get; set; }
        public string Error { get; set; }
    }
}
