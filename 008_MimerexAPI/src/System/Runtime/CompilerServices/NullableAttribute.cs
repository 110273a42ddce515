/*
 * Declares an internal attribute that keeps nullable flags as a byte array, built from one byte or
 * a whole array.
 */
#pragma warning disable 

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.GenericParameter |
        AttributeTargets.Parameter |
        AttributeTargets.Property |
        AttributeTargets.ReturnValue |
        AttributeTargets.Field |
        AttributeTargets.Event,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public NullableAttribute(byte a)
        {
            this.NullableFlags = new byte[] { a };
        }

        public NullableAttribute(byte[] a)
        {
            // The array is stored as passed, not copied, so later changes made through the
            // caller's reference show in NullableFlags.
            this.NullableFlags = a;
        }
    }
}
