using Core;

namespace Talents.Warcaller.Effects
{
    /// <summary>
    /// Necromancer lane: registers the chance to raise a fallen enemy for ZDO sync.
    /// </summary>
    internal static class RaiseDeadEffect
    {
        public static void Register()
        {
            // This only registers the key for sync; it applies no effect of its own.
            ZdoSyncService.RegisterFloat("warcaller_necromancer_chance");
        }
    }
}
