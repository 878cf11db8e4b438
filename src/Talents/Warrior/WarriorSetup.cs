/*
 * Registers the warrior talent's status effects, hand VFX and effect hooks at most once. Register
 * returns at once after a completed run; the flag is set only after every call succeeds, so an
 * exception midway leaves it false and a later call repeats from the start. Names passed as
 * literal strings must match what each effect uses for its own hash, while the Triumph, Discipline
 * and Last Bastion effects pass their EffectName constants so their stable hashes line up.
 */
using HarmonyLib;
using Core;
using Talents.Shared;
using Talents.Warrior.Effects;
using UnityEngine;

namespace Talents.Warrior
{
    public static class WarriorSetup
    {
        private static bool _registered;

        public static void Register()
        {
            if (_registered) return;
            MasterAtArmsEffect.Register();
            SetupHelpers.RegisterStatusEffect<SE_WarriorRiposte>("TT_Warrior_Riposte");
            SetupHelpers.RegisterStatusEffect<SE_WarriorRevengeReady>("TT_Warrior_RevengeReady");
            // The revenge VFX shows on the right hand while the warrior_revenge_vfx_active key is
            // in effect.
            TalentHandVfx.Register(
                "warrior_revenge_vfx_active",
                "vfx_warrior_revenge",
                HandSlot.Right);
            SetupHelpers.RegisterStatusEffect<SE_Hamstrung>("TT_Warrior_Hamstrung");
            SetupHelpers.RegisterStatusEffect<SE_WarriorImpale>("TT_Warrior_Impale");
            SetupHelpers.RegisterStatusEffect<SE_WarriorTriumphCooldown>(SE_WarriorTriumphCooldown.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_WarriorTriumphHeal>(SE_WarriorTriumphHeal.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_WarriorDisciplineStamina>(SE_WarriorDisciplineStamina.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_WarriorLastBastionInvuln>(SE_WarriorLastBastionInvuln.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_WarriorLastBastionCooldown>(SE_WarriorLastBastionCooldown.EffectName);
            SetupHelpers.RegisterStatusEffect<SE_WarriorEvenGround>("TT_Warrior_EvenGround");
            SetupHelpers.RegisterStatusEffect<SE_WarriorSecondWind>("TT_Warrior_SecondWind");
            SetupHelpers.RegisterStatusEffect<SE_WarriorSecondWindCooldown>("TT_Warrior_SecondWind_CD");
            WarriorSecondWindEffect.Register();
            _registered = true;
        }
    }
}
