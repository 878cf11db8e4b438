using Core;

namespace Talents.Warcaller.Effects;

// ---------------------------------------------------------------------------
// Raise Dead — registers the "warcaller_necromancer_chance" value for ZDO
// sync, so other code reads the synced chance.
// ---------------------------------------------------------------------------
internal static class RaiseDeadEffect
{
    public static void Register()
    {
        // Registration only; the effect itself has no update loop here.
        ZdoSyncService.RegisterFloat("warcaller_necromancer_chance");
    }
}
