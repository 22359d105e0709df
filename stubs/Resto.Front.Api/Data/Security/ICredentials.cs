// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Data.Security
{
    /// <summary>Credentials of an authenticated user, required for changes of orders.</summary>
    public interface ICredentials
    {
    }
}
