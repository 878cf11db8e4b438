/*
 * Marker attribute with no data, allowed once per constructor.
 */
using System;

namespace Newtonsoft.Json
{
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false)]
    sealed class JsonConstructorAttribute : Attribute
    { }
}
