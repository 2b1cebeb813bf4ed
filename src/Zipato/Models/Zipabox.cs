namespace ZipaTenant.Zipato.Models
{
    /// <summary>
    /// A box of the account, as the cloud lists it; LocalIp is where its local API answers.
    /// </summary>
    public class Zipabox
    {
        public string LocalIp { get; set; }
        public bool Online { get; set; }
    }
}
