// Stand-in of ReactiveUI.Fody's [Reactive] attribute: marks an auto-property whose setter the weaver
// (../Weaver) rewrites to raise ReactiveUI's change notification.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute { }
}
