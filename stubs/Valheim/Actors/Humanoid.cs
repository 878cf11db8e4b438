// Stand-in for the game Valheim (Humanoid): lets the plug-in run here; not the game.
using UnityEngine;

// A character with an inventory, equipment, attacks and blocking.
public class Humanoid : Character
{
    public float m_blockStaminaDrain = 10f;
    public float m_perfectBlockStaminaDrain = 5f;
    public EffectList m_blockEffects = new EffectList();
    public EffectList m_perfectBlockEffect = new EffectList();

    public Inventory m_inventory;
    public VisEquipment m_visEquipment;
    public ItemDrop.ItemData m_unarmedWeapon;
    public ItemDrop.ItemData m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_ammoItem;
    public Attack m_currentAttack;
    public Attack m_previousAttack;
    public float m_blockTimer = -1f;
    public int m_blockCharges;
    public float m_attackDrawTime;
    public float m_lastCombatTimer;

    public override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory("Inventory", null, 8, 4);
        m_visEquipment = GetComponent<VisEquipment>();
        // The game takes the unarmed weapon from an item prefab set on the character. This stub
        // builds a bare item in code when none is set: one-handed, Unarmed skill, 6 blunt damage.
        if (m_unarmedWeapon == null)
        {
            m_unarmedWeapon = new ItemDrop.ItemData();
            m_unarmedWeapon.m_shared.m_name = "Unarmed";
            m_unarmedWeapon.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
            m_unarmedWeapon.m_shared.m_skillType = Skills.SkillType.Unarmed;
            m_unarmedWeapon.m_shared.m_damages.m_blunt = 6f;
        }
    }

    public override void CustomFixedUpdate(float dt)
    {
        base.CustomFixedUpdate(dt);
        if (IsDead()) return;
        m_lastCombatTimer += dt;
        if (m_currentAttack != null)
        {
            m_currentAttack.Update(dt);
            if (m_currentAttack != null && m_currentAttack.IsDone())
            {
                m_previousAttack = m_currentAttack;
                m_currentAttack = null;
            }
        }
        m_blockTimer = IsBlocking() ? (m_blockTimer < 0f ? 0f : m_blockTimer + dt) : -1f;
        if (m_blockTimer < 0f) m_blockCharges = 0;
        if (m_rightItem != null) DrainEquipedItemDurability(m_rightItem, dt);
        if (m_leftItem != null) DrainEquipedItemDurability(m_leftItem, dt);
    }

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public ItemDrop.ItemData GetLeftItem() => m_leftItem;

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon()) return m_rightItem;
        if (m_leftItem != null && m_leftItem.IsWeapon()) return m_leftItem;
        return m_unarmedWeapon;
    }

    public ItemDrop.ItemData GetCurrentBlocker() => m_leftItem ?? GetCurrentWeapon();

    public override bool InAttack() => m_currentAttack != null;
    public override bool IsBlocking() => m_blocking && !InAttack() && !InDodge() && !IsStaggering() && GetCurrentBlocker() != null;
    public virtual bool IsWeaponLoaded() => false;
    public virtual void ResetLoadedWeapon() { }

    // ---- equipment ----

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        // triggerEquipEffects is ignored here. The game's EquipItem plays the item's equip effects
        // and applies its equip status effect, and neither happens in this stub. Only the slot
        // fields, m_equipped and the two hand names on VisEquipment change.
        if (item == null || IsItemEquiped(item)) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Torch:
            case ItemDrop.ItemData.ItemType.Tool:
                UnequipItem(m_rightItem);
                if (m_leftItem != null && IsTwoHanded(m_leftItem)) UnequipItem(m_leftItem);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                UnequipItem(m_rightItem);
                UnequipItem(m_leftItem);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                UnequipItem(m_rightItem);
                UnequipItem(m_leftItem);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                UnequipItem(m_leftItem);
                if (m_rightItem != null && IsTwoHanded(m_rightItem)) UnequipItem(m_rightItem);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Chest: UnequipItem(m_chestItem); m_chestItem = item; break;
            case ItemDrop.ItemData.ItemType.Legs: UnequipItem(m_legItem); m_legItem = item; break;
            case ItemDrop.ItemData.ItemType.Helmet: UnequipItem(m_helmetItem); m_helmetItem = item; break;
            case ItemDrop.ItemData.ItemType.Shoulder: UnequipItem(m_shoulderItem); m_shoulderItem = item; break;
            case ItemDrop.ItemData.ItemType.Utility: UnequipItem(m_utilityItem); m_utilityItem = item; break;
            case ItemDrop.ItemData.ItemType.Ammo: UnequipItem(m_ammoItem); m_ammoItem = item; break;
            default: return false;
        }
        item.m_equipped = true;
        if (m_visEquipment != null)
        {
            m_visEquipment.m_rightItem = m_rightItem?.m_shared.m_name ?? "";
            m_visEquipment.m_leftItem = m_leftItem?.m_shared.m_name ?? "";
        }
        return true;
    }

    private static bool IsTwoHanded(ItemDrop.ItemData item) =>
        item.m_shared.m_itemType is ItemDrop.ItemData.ItemType.TwoHandedWeapon or ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft or ItemDrop.ItemData.ItemType.Bow;

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        // triggerEquipEffects is ignored here as well. The stub only clears every slot holding the
        // item and resets m_equipped, with no unequip effects or status-effect update as in the
        // game.
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_ammoItem == item) m_ammoItem = null;
        item.m_equipped = false;
    }

    public bool IsItemEquiped(ItemDrop.ItemData item) =>
        item == m_rightItem || item == m_leftItem || item == m_chestItem || item == m_legItem ||
        item == m_helmetItem || item == m_shoulderItem || item == m_utilityItem || item == m_ammoItem;

    public override float GetBodyArmor()
    {
        float armor = 0f;
        foreach (ItemDrop.ItemData item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem })
            if (item != null) armor += item.GetArmor();
        m_seman.ApplyArmorMods(ref armor);
        return armor;
    }

    public override HitData.DamageModifiers GetDamageModifiersBase()
    {
        HitData.DamageModifiers modifiers = m_damageModifiers;
        foreach (ItemDrop.ItemData item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem })
            if (item != null) modifiers.Apply(item.m_shared.m_damageModifiers);
        return modifiers;
    }

    public float GetEquipmentAttackStaminaModifier()
    {
        float modifier = 0f;
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem })
            if (item != null) modifier += item.m_shared.m_attackStaminaModifier;
        return modifier;
    }

    public void DrainEquipedItemDurability(ItemDrop.ItemData item, float dt)
    {
        if (!item.m_shared.m_useDurability || item.m_shared.m_durabilityDrain <= 0f) return;
        item.m_durability = Mathf.Max(0f, item.m_durability - item.m_shared.m_durabilityDrain * dt);
    }

    public virtual bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        StatusEffect effect = item.m_shared.m_consumeStatusEffect;
        if (effect == null || !effect.CanAdd(this) || m_seman.HaveStatusEffect(effect.NameHash())) return false;
        m_seman.AddStatusEffect(effect, true);
        inventory?.RemoveItem(item, 1);
        return true;
    }

    // ---- attacks ----

    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InAttack() || IsStaggering() || InDodge() || IsDead()) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        Attack template = secondaryAttack ? weapon?.m_shared.m_secondaryAttack : weapon?.m_shared.m_attack;
        if (template == null) return false;
        Attack attack = template.Clone();
        float draw = GetAttackDrawPercentage();
        if (!attack.Start(this, weapon, m_previousAttack, Time.time - weapon.m_lastAttackTime, draw)) return false;
        m_currentAttack = attack;
        m_lastCombatTimer = 0f;
        return true;
    }

    // How far a bow is drawn, 0 to 1; skill shortens the draw down to a fifth of its base time.
    public float GetAttackDrawPercentage()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || !weapon.m_shared.m_attack.m_bowDraw || m_attackDrawTime <= 0f) return 0f;
        float skill = GetSkillFactor(weapon.m_shared.m_skillType);
        float drawTime = Mathf.Lerp(weapon.m_shared.m_attack.m_drawDurationMin, weapon.m_shared.m_attack.m_drawDurationMin * 0.2f, skill);
        return drawTime > 0f ? Mathf.Clamp01(m_attackDrawTime / drawTime) : 1f;
    }

    public override float GetAttackSpeedFactorMovement()
    {
        if (m_currentAttack != null) return m_currentAttack.m_speedFactor;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        return m_attackDrawTime > 0f && weapon != null ? weapon.m_shared.m_attack.m_speedFactor : 1f;
    }

    // ---- blocking ----

    public override bool BlockAttack(HitData hit, Character attacker)
    {
        if (Vector3.Dot(hit.m_dir, transform.forward) > 0.5f) return false;
        ItemDrop.ItemData blocker = GetCurrentBlocker();
        if (blocker == null) return false;
        bool parry = blocker.m_shared.m_timedBlockBonus > 1f && m_blockTimer != -1f && m_blockTimer < 0.25f;
        float blockPower = blocker.GetBlockPower(GetSkillFactor(Skills.SkillType.Blocking));
        if (parry)
        {
            float bonus = blocker.m_shared.m_timedBlockBonus;
            m_seman.ModifyTimedBlockBonus(ref bonus);
            blockPower *= bonus;
        }
        float total = hit.GetTotalBlockableDamage();
        float used = blockPower > 0f ? Mathf.Min(total / blockPower, 1f) : 1f;
        float staminaUse = (parry ? m_perfectBlockStaminaDrain : m_blockStaminaDrain) * used;
        m_seman.ModifyBlockStaminaUsage(staminaUse, ref staminaUse);
        if (!HaveStamina(staminaUse)) return false;
        UseStamina(staminaUse);

        HitData.DamageTypes left = hit.m_damage.Clone();
        left.ApplyArmor(blockPower);
        hit.BlockDamage(total - left.GetTotalBlockableDamage());
        hit.m_pushForce = Mathf.Max(0f, hit.m_pushForce - blocker.GetDeflectionForce());
        RaiseSkill(Skills.SkillType.Blocking, parry ? 2f : 1f);
        if (parry)
        {
            m_perfectBlockEffect.Create(hit.m_point, Quaternion.identity);
            if (attacker != null) attacker.Stagger(-hit.m_dir);
            (this as Player)?.AddAdrenaline(blocker.m_shared.m_perfectBlockAdrenaline);
        }
        else m_blockEffects.Create(hit.m_point, Quaternion.identity);
        // A blocker that builds charges answers the last block of a row with a counter-strike.
        if (blocker.m_shared.m_buildBlockCharges && ++m_blockCharges >= blocker.m_shared.m_maxBlockCharges)
        {
            m_blockCharges = 0;
            if (attacker != null) CounterStrike(attacker, blocker, blockPower);
        }
        return true;
    }

    // The charged block bursts back at the attacker: the block power as a staggering blunt blow.
    private void CounterStrike(Character attacker, ItemDrop.ItemData blocker, float blockPower)
    {
        Vector3 dir = attacker.transform.position - transform.position;
        var strike = new HitData
        {
            m_point = attacker.GetCenterPoint(), m_dir = dir.sqrMagnitude > 0f ? dir.normalized : transform.forward,
            m_pushForce = blocker.GetDeflectionForce(), m_skill = Skills.SkillType.Blocking,
            m_hitType = IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit,
        };
        strike.m_damage.m_blunt = blockPower;
        strike.SetAttacker(this);
        attacker.Damage(strike);
        attacker.Stagger(strike.m_dir);
    }
}
