// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Data.Organization
{
    /// <summary>The restaurant iikoFront works in.</summary>
    public interface IRestaurant
    {
        /// <summary>The restaurant's name.</summary>
        string Name { get; }

        /// <summary>The restaurant's address.</summary>
        string Address { get; }
    }

    /// <summary>A point of sale (its members are not called by the plug-in).</summary>
    public interface IPointOfSale
    {
    }
}
