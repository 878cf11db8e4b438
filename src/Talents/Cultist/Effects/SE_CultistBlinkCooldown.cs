/*
 * A six-second cooldown for Blink that supplies the base cooldown type only its name, tooltip and
 * icon keys and its length; SE_CultistBlinkWard starts it when an unspent ward expires.
 */
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    public class SE_CultistBlinkCooldown : SE_TalentCooldown
    {
        public const string EffectName = "TT_Cultist_Blink_CD";
        public const float Cooldown = 6f;

        public static int Hash => EffectName.GetStableHashCode();

        protected override string NameKey => "$tt_cultist_blink_name";
        protected override string TooltipKey => "$tt_cultist_blink_desc";
        protected override string IconKey => "cultist.blink";
        protected override float Seconds => Cooldown;
    }
}
