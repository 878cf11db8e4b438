namespace Core.Builds
{
    /// <summary>
    /// One named build as stored: its name and its <see cref="BuildCode"/> string.
    /// </summary>
    public sealed class SavedBuild
    {
        public string Name { get; set; }
        /// <summary>
        /// Not checked here. Decoding it can still report an error.
        /// </summary>
        public string Code { get; set; }
    }
}
