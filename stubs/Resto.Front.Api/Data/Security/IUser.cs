// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Data.Security
{
    /// <summary>An iikoFront user.</summary>
    public interface IUser
    {
        /// <summary>The user's name.</summary>
        string Name { get; }
    }
}
