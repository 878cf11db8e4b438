/*
 * The creature-only form of Blood Return, where the up-front heal is a share of maximum health
 * rather than a flat amount.
 */
using HarmonyLib;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    public class SE_CultistBloodMend : SE_CultistBloodReturn
    {
        public new const string EffectName = "TT_Cultist_BloodMend";

        public new static int Hash => EffectName.GetStableHashCode();

        public override bool CanAdd(Character character) =>
            character != null && !character.IsPlayer();

        /// <summary>
        /// For example, a skill level of 0.2 on 500 maximum health heals 100.
        /// </summary>
        protected override float UpFront(float skillLevel) => skillLevel * m_character.GetMaxHealth();
    }
}
