/*
 * Around a local player's block, temporarily switches the held blocker to build block charges with
 * a maximum of 5, then puts its own settings back afterwards. The prefix records the blocker and
 * its original values in static fields and the postfix writes them back, so the two must run as a
 * pair around each block.
 */
using Core;

namespace Talents.Bulwark {
    public static class BulwarkBlockChargePatch {
        internal const int ChargeThreshold = 5;
        static bool _savedEnabled;
        static int  _savedMaxCharges;
        static ItemDrop.ItemData _savedBlocker;

        public static void OnHumanoidBlockAttackPrefix(Humanoid instance) {
            // Cleared first so that a postfix following a skipped prefix restores nothing.
            _savedBlocker = null;
            if (!(instance is Player player) || player != Player.m_localPlayer) return;
            var runtime = TalentRuntimeService.GetCached(player);
            if (runtime == null || !runtime.Cache.HasFlag("bulwark_block_charges")) return;
            var blocker = instance.GetCurrentBlocker();
            if (blocker?.m_shared == null) return;
            _savedBlocker = blocker;
            _savedEnabled = blocker.m_shared.m_buildBlockCharges;
            _savedMaxCharges = blocker.m_shared.m_maxBlockCharges;
            blocker.m_shared.m_buildBlockCharges = true;
            blocker.m_shared.m_maxBlockCharges   = ChargeThreshold;
        }

        public static void OnHumanoidBlockAttackPostfix() {
            if (_savedBlocker == null) return;
            _savedBlocker.m_shared.m_buildBlockCharges       = _savedEnabled;
            _savedBlocker.m_shared.m_maxBlockCharges         = _savedMaxCharges;
            _savedBlocker = null;
        }
    }
}
