/*
 * Data-free attribute allowed on methods, properties, fields, parameters and return values, and
 * repeatable on one target.
 */
using System;

namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true)]
    sealed class NotNullAttribute : Attribute
    {
        public NotNullAttribute() { }
    }
}
