/*
 * These option enums control JSON reading and writing: how dates, floats, nulls, defaults,
 * references, type names, constructors and missing members are handled. Three of them are marked
 * Flags, so their values combine bitwise. JsonContainerType names the kind of container (object,
 * array or constructor) being read or written. Every member is given its number explicitly, so a
 * stored or configured integer keeps meaning the same option.
 */
using System;

namespace Newtonsoft.Json
{
    internal enum ConstructorHandling
    {
        Default = 0,
        AllowNonPublicDefaultConstructor = 1
    }

    internal enum DateFormatHandling
    {
        IsoDateFormat = 0,
        MicrosoftDateFormat = 1
    }

    internal enum DateParseHandling
    {
        None = 0,
        DateTime = 1,
        DateTimeOffset = 2
    }

    internal enum DateTimeZoneHandling
    {
        Local = 0,
        Utc = 1,
        Unspecified = 2,
        RoundtripKind = 3
    }

    /// <summary>
    /// IgnoreAndPopulate is 3, the bitwise union of Ignore (1) and Populate (2).
    /// </summary>
    [Flags]
    internal enum DefaultValueHandling
    {
        Include = 0,
        Ignore = 1,
        Populate = 2,
        IgnoreAndPopulate = 3
    }

    internal enum FloatFormatHandling
    {
        String = 0,
        Symbol = 1,
        DefaultValue = 2
    }

    internal enum FloatParseHandling
    {
        Double = 0,
        Decimal = 1
    }

    internal enum Formatting
    {
        None = 0,
        Indented = 1
    }

    internal enum JsonContainerType
    {
        None = 0,
        Object = 1,
        Array = 2,
        Constructor = 3
    }

    internal enum MemberSerialization
    {
        OptOut = 0,
        OptIn = 1,
        Fields = 2
    }

    internal enum MetadataPropertyHandling
    {
        Default = 0,
        ReadAhead = 1,
        Ignore = 2
    }

    internal enum MissingMemberHandling
    {
        Ignore = 0,
        Error = 1
    }

    internal enum NullValueHandling
    {
        Include = 0,
        Ignore = 1
    }

    internal enum ObjectCreationHandling
    {
        Auto = 0,
        Reuse = 1,
        Replace = 2
    }

    [Flags]
    internal enum PreserveReferencesHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        /// <summary>
        /// All is Objects | Arrays, that is 1 | 2 = 3.
        /// </summary>
        All = 3
    }

    internal enum ReferenceLoopHandling
    {
        Error = 0,
        Ignore = 1,
        Serialize = 2
    }

    internal enum Required
    {
        Default = 0,
        AllowNull = 1,
        Always = 2,
        DisallowNull = 3
    }

    internal enum StringEscapeHandling
    {
        Default = 0,
        EscapeNonAscii = 1,
        EscapeHtml = 2
    }

    internal enum TypeNameAssemblyFormatHandling
    {
        Simple = 0,
        Full = 1
    }

    [Flags]
    internal enum TypeNameHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        All = 3,
        /// <summary>
        /// Auto is 4, a bit outside All (3), so it is not a combination of Objects and Arrays.
        /// </summary>
        Auto = 4
    }
}
