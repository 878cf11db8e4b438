using Integration;

namespace Talents.Shared;

// Times an aura's visual pulse on a clock this class owns: at most one pulse every
// Interval seconds, and only while the aura is at work on others.
internal sealed class AuraPulse(string effect)
{
    internal const float Interval = 5f;

    /// <summary>
    /// Starts full, so the first Tick while the aura is at work pulses at once.
    /// </summary>
    private float _since = Interval;

    internal void Advance(float dt) => _since += dt;
    /// <summary>
    /// Restarts the wait, so the next pulse is at least Interval away.
    /// </summary>
    internal void Hold() => _since = 0f;

    internal void Tick(Character carrier, bool atWorkOnOthers)
    {
        if (!atWorkOnOthers || _since < Interval) return;

        _since = 0f;
        StatusEffectVfx.PlayOnCharacter(effect, carrier);
    }
}
