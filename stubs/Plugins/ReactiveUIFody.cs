// Stand-in of ReactiveUI.Fody's attribute only (the Fody weaver is not served): [Reactive] marks a property, nothing weaves it.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
