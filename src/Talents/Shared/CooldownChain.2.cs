namespace Talents.Shared
{
    // Starts a cooldown status effect on the owner once the active effect is done.
    // Must be called from the active SE's Stop(); the cooldown is added directly to the
    // owner's SEMan.
    internal static class CooldownChain
    {
        /// <summary>
        /// IsDone is checked so that removing the effect early, before it finished, does not start
        /// a cooldown.
        /// </summary>
        public static void StartAfter(StatusEffect active, int cooldownHash)
        {
            if (active == null || !active.IsDone()) return;
            var character = active.m_character;
            // No cooldown is added to a dead character, because the status effects are being torn
            // down.
            if (character == null || character.IsDead()) return;
            character.GetSEMan()?.AddStatusEffect(cooldownHash, false, 0);
        }
    }
}
