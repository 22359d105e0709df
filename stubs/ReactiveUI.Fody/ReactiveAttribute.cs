// Stand-in for the ReactiveUI.Fody package (not served here): only the attribute the project uses.
// Without the Fody weaver the marked properties stay plain auto-properties.
namespace ReactiveUI.Fody.Helpers
{
    using System;

    /// <summary>Marks a property to be woven into a reactive property by ReactiveUI.Fody.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
