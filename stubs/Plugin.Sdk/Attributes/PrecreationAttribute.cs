// Stand-in for the maker's plug-in SDK (Plugin.Sdk, not served): only what the plug-in calls.
namespace Plugin.Sdk.Attributes
{
    using System;

    /// <summary>Marks a class that the plug-in's start creates and registers with iikoFront at start-up.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}
