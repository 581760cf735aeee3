namespace EVVALOR.Concord.WebSign.plugin
{
    /// <summary>
    /// A signer that the WebSign server notifies by email/SMS.
    /// </summary>
    public class MSNotification
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public string MobilePhone { get; set; }

        public int GroupNumber { get; set; }
    }
}
