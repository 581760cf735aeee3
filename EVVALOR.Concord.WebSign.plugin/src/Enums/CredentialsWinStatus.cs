namespace EVVALOR.Concord.WebSign.plugin.Enums
{
    public enum CredentialsWinStatus
    {
        Cancel,
        Ok
    }
}
