/*
 * Options for loading JSON into tokens: whether comments and line info are kept, how duplicate
 * property names are treated, and how arrays merge.
 */
namespace Newtonsoft.Json.Linq
{
    internal enum CommentHandling
    {
        Ignore = 0,
        Load = 1
    }

    internal enum DuplicatePropertyNameHandling
    {
        Replace = 0,
        Ignore = 1,
        Error = 2
    }

    internal enum LineInfoHandling
    {
        Ignore = 0,
        Load = 1
    }

    internal enum MergeArrayHandling
    {
        Concat = 0,
        Union = 1,
        Replace = 2,
        Merge = 3
    }
}
