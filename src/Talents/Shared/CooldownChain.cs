namespace Talents.Shared;

// Once an active status effect has run out, its cooldown status effect goes on the same
// character.
internal static class CooldownChain
{
    public static void StartAfter(StatusEffect active, int cooldownHash)
    {
        // Does nothing until the active effect reports done.
        if (active == null || !active.IsDone()) return;

        var character = active.m_character;
        // A missing or dead character gets no cooldown.
        if (character == null || character.IsDead()) return;

        character.GetSEMan()?.AddStatusEffect(cooldownHash, false, 0, 0f, -1);
    }
}
