/*
 * Wraps a talent id, turning null into an empty string, and converts implicitly back to that
 * string.
 */
namespace Core
{
    public readonly struct TalentRef
    {
        public string Id { get; }
        public TalentRef(string id) { Id = id ?? string.Empty; }
        public override string ToString() => Id;
        public static implicit operator string(TalentRef talentRef) => talentRef.Id;
    }
}
