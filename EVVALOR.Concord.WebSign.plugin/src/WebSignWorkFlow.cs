namespace EVVALOR.Concord.WebSign.plugin
{
    public enum SendMethod
    {
        Parallel,
        Sequential
    }

    /// <summary>
    /// A saved set of signers (wf_NAME.xml in the workflow directory) for documents whose signers are ProfileName.
    /// </summary>
    public class WebSignWorkFlow
    {
        public string ProfileName { get; set; }

        public SendMethod SendMethod { get; set; }

        public WebSignWorkFlowSigner[] Signers { get; set; }
    }

    public class WebSignWorkFlowSigner
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public string Mobile { get; set; }

        public bool include { get; set; }

        public short order { get; set; }
    }
}
