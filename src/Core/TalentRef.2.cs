namespace Core
{
    /// <summary>
    /// Design-time handle to a talent. Compiles to the id it wraps; the only thing it changes
    /// versus a plain "shaman.totem_focus" literal is that a typo becomes a build error and a
    /// rename updates every reference in the editor.
    /// </summary>
    public readonly struct TalentRef
    {
        /// <summary>
        /// Never null: the constructor turns null into an empty string.
        /// </summary>
        public string Id { get; }

        public TalentRef(string id) { Id = id ?? string.Empty; }

        public override string ToString() => Id;

        public static implicit operator string(TalentRef talentRef) => talentRef.Id;
    }
}
