/*
 * Reflects part of the damage the local player takes back onto the attacker. When the thorns flag
 * is set, OnCharacterDamagePrefix records the amount and the attacker in static fields.
 * OnCharacterDamagePostfix then takes and clears both and damages the attacker with a proc hit of
 * that amount.
 */
using Core;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Bulwark;

public static class BulwarkThornsPatch
{
    private static float _reflectAmount;
    private static Character? _attacker;

    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        if (instance != Player.m_localPlayer) return;

        // Reset at the start so values from an earlier hit can't carry over when this hit returns
        // early.
        _reflectAmount = 0f;
        _attacker = null;

        if (!hit.HaveAttacker()) return;

        var runtime = TalentRuntimeService.GetCached((Player)instance);
        if (runtime is null || !runtime.Cache.HasFlag("bulwark_thorns")) return;

        var pct = runtime.Cache.GetFloat("bulwark_thorns_reflect_pct");
        // Example: a 40-damage hit with a 0.2 reflect share sends 8 damage back.
        _reflectAmount = hit.GetTotalDamage() * pct;
        _attacker = hit.GetAttacker();
    }

    public static void OnCharacterDamagePostfix()
    {
        if (_reflectAmount <= 0f || _attacker == null) return;

        var attacker = _attacker;
        var damage = _reflectAmount;
        _reflectAmount = 0f;
        _attacker = null;

        var reflect = ProcHits.NewProcHit(attacker.GetCenterPoint());
        reflect.m_damage.m_damage = damage;
        attacker.Damage(reflect);
    }
}
