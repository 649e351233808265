/*
 * Local copies of the nullable-analysis attributes NotNull and NotNullWhen, for fields, parameters
 * and properties; this NotNullWhen takes no bool argument.
 */
namespace System.Diagnostics.CodeAnalysis
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Parameter | System.AttributeTargets.Property)]
    public sealed class NotNullAttribute : System.Attribute
    {
        public NotNullAttribute() { }
    }
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Parameter | System.AttributeTargets.Property)]
    public sealed class NotNullWhenAttribute : System.Attribute
    {
        public NotNullWhenAttribute() { }
    }
}
