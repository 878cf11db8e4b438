/*
 * Attribute for classes and interfaces, at most one per target, that adds an AllowNullItems flag.
 * The string constructor passes the id to the base and leaves the flag false.
 */
using System;

namespace Newtonsoft.Json
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
    sealed class JsonArrayAttribute : JsonContainerAttribute
    {
        private bool _allowNullItems;
        public bool AllowNullItems
        {
            get => _allowNullItems;
            set => _allowNullItems = value;
        }

        public JsonArrayAttribute() { }
        public JsonArrayAttribute(bool allowNullItems) => _allowNullItems = allowNullItems;
        public JsonArrayAttribute(string id) : base(id) { }
    }
}
