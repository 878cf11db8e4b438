/*
 * Declares shared enums, delegates and interfaces across three namespaces, with no executable
 * logic of its own. It defines parse outcomes and time-zone kinds, contract resolution, type-name
 * binding, value access on a target object, and extension-data get/set. It also covers
 * construction and serialization callbacks, a null-merge flag, and list/dictionary wrappers that
 * expose their underlying object.
 */
using System;
using System.Numerics;
using System.Runtime.Serialization;

namespace Newtonsoft.Json.Utilities
{
    // Specifies the state of the results.
    internal enum ParseResult
    {
        None,

        Success,

        Overflow,

        Invalid
    }

    internal enum ParserTimeZone
    {
        /// <summary>
        /// Explicit values fix the integer of each member at 0 through 3, so reordering members
        /// does not change casts.
        /// </summary>
        Unspecified=0,
        Utc=1,
        LocalWestOfUtc=2,
        LocalEastOfUtc=3,
    }
}

namespace Newtonsoft.Json.Serialization
{
    internal delegate System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<object, object>> ExtensionDataGetter(object o);
    internal delegate void ExtensionDataSetter(object o, string key, object value);
    internal interface IContractResolver
    {
        JsonContract ResolveContract(System.Type type);
    }

    internal interface ISerializationBinder
    {
        System.Type BindToType(string assemblyName, string typeName);
        /// <summary>
        /// Reverses BindToType, returning both names through out parameters instead of a return
        /// value.
        /// </summary>
        void BindToName(System.Type serializedType, out string assemblyName, out string typeName);
    }

    internal interface IValueProvider
    {
        void SetValue(object target, object value);
        object GetValue(object target);
    }

    internal delegate object ObjectConstructor<T>(params object[] args);
    internal delegate void SerializationCallback(object o, System.Runtime.Serialization.StreamingContext context);
    internal delegate void SerializationErrorCallback(object o, System.Runtime.Serialization.StreamingContext context, ErrorContext errorContext);
}

namespace Newtonsoft.Json.Linq
{
    [System.Flags]
    internal enum MergeNullValueHandling
    {
        /// <summary>
        /// Because Ignore is zero, it is the value when no flag is set, and a HasFlag check for it
        /// is always true.
        /// </summary>
        Ignore = 0,

        Merge = 1
    }
}

namespace Newtonsoft.Json.Utilities
{
    internal interface IWrappedCollection : System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable
    {
        object UnderlyingCollection { get; }
    }

    internal interface IWrappedDictionary : System.Collections.IDictionary, System.Collections.ICollection, System.Collections.IEnumerable
    {
        object UnderlyingDictionary { get; }
    }

    internal delegate T Creator<T>();
    /// <summary>
    /// The target is passed apart from the params array, so callers can add any number of trailing
    /// arguments.
    /// </summary>
    internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
