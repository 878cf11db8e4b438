/*
 * Contracts for renting and returning pooled arrays, and for reporting a text line and position.
 */
namespace Newtonsoft.Json
{
    internal interface IArrayPool<T>
    {
        T[] Rent(int minimumLength);
        void Return(T[] array);
    }

    internal interface IJsonLineInfo
    {
        bool HasLineInfo();
        int LineNumber { get; }
        int LinePosition { get; }
    }
}
