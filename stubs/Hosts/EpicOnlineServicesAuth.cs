// Stand-in for the Epic Online Services SDK: the two Auth enums that the module passes to Epic.
namespace Epic.OnlineServices.Auth
{
    public enum LoginCredentialType
    {
        ExternalAuth
    }

    public enum ExternalCredentialType
    {
        SteamAppTicket
    }
}
