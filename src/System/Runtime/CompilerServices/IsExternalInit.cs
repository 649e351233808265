/*
 * Declares the marker type C# needs for init-only setters.
 */
namespace System.Runtime.CompilerServices
{
    public sealed class IsExternalInit
    {
        public IsExternalInit() { }
    }
}
