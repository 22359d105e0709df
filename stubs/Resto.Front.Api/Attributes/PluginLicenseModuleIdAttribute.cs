// Stand-in for the iiko Front API V7 (Resto.Front.Api): only the members the plug-in calls.
namespace Resto.Front.Api.Attributes
{
    using System;

    /// <summary>Names the licence module that iikoFront checks before it creates the plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        /// <summary>Creates the attribute.</summary>
        /// <param name="moduleId">The licence module id.</param>
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        /// <summary>The licence module id.</summary>
        public int ModuleId { get; }
    }
}
