// Stand-in for the game Valheim (ItemDrop, Inventory): lets the plug-in run here; not the game.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        /// <summary>
        /// This enum has fewer members than the game's ItemType, which also has values such as
        /// Customization, Fish and Trinket. Items of those kinds cannot be described with this
        /// stub.
        /// </summary>
        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6, Chest = 7,
            Ammo = 9, Legs = 11, Hands = 12, Trophy = 13, TwoHandedWeapon = 14, Torch = 15, Misc = 16, Shoulder = 17,
            Utility = 18, Tool = 19, TwoHandedWeaponLeft = 22,
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_useDurabilityDrain = 1f;
            public float m_durabilityDrain;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 30f;
            public float m_backstabBonus = 4f;
            public bool m_dodgeable = true;
            public bool m_blockable = true;
            public short m_toolTier;
            public float m_armor;
            public float m_armorPerLevel;
            public float m_movementModifier;
            public float m_attackStaminaModifier;
            public float m_blockPower;
            public float m_blockPowerPerLevel;
            public float m_deflectionForce;
            public float m_deflectionForcePerLevel;
            public float m_timedBlockBonus = 1.5f;
            public float m_perfectBlockAdrenaline;
            public bool m_buildBlockCharges;
            public int m_maxBlockCharges;
            public List<HitData.DamageModPair> m_damageModifiers = new List<HitData.DamageModPair>();
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public string m_ammoType = "";
            public float m_aiAttackRange = 2f;
            public float m_aiAttackInterval = 2f;
            public StatusEffect m_consumeStatusEffect;
            public float m_food, m_foodStamina, m_foodEitr;
            public float m_foodBurnTime = 1800f;
            public float m_equipDuration = 0.5f;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public bool m_equipped;
        public Vector2Int m_gridPos;
        public float m_lastAttackTime;

        public bool IsWeapon() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.Bow or ItemType.TwoHandedWeapon or ItemType.TwoHandedWeaponLeft or ItemType.Torch;

        public float GetMaxDurability() => m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        // A broken item (durability used up) deals nothing and gives no armor.
        public HitData.DamageTypes GetDamage()
        {
            HitData.DamageTypes damage = m_shared.m_damages.Clone();
            if (m_quality > 1) damage.Add(m_shared.m_damagesPerLevel, m_quality - 1);
            if (m_shared.m_useDurability && m_durability <= 0f) damage.Modify(0f);
            return damage;
        }

        public float GetArmor() => m_shared.m_useDurability && m_durability <= 0f ? 0f : m_shared.m_armor + Mathf.Max(0, m_quality - 1) * m_shared.m_armorPerLevel;

        public float GetBaseBlockPower(int quality) => m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;

        public float GetBlockPower(float skillFactor) => GetBlockPower(m_quality, skillFactor);

        // Full skill adds half the base block power.
        public float GetBlockPower(int quality, float skillFactor)
        {
            float basePower = GetBaseBlockPower(quality);
            return basePower + basePower * skillFactor * 0.5f;
        }

        public float GetBlockPowerTooltip(int quality) =>
            GetBlockPower(quality, Player.m_localPlayer != null ? Player.m_localPlayer.GetSkillFactor(Skills.SkillType.Blocking) : 0f);

        public float GetDeflectionForce() => GetDeflectionForce(m_quality);
        public float GetDeflectionForce(int quality) => m_shared.m_deflectionForce + Mathf.Max(0, quality - 1) * m_shared.m_deflectionForcePerLevel;

        public float GetWeaponLoadingTime() => m_shared.m_attack.m_reloadTime;
        // The drain per second of drawing, changed by the local player's status effects as attack stamina is.
        public float GetDrawStaminaDrain()
        {
            float drain = m_shared.m_attack.m_drawStaminaDrain;
            if (drain <= 0f || Player.m_localPlayer == null) return drain;
            float use = drain;
            Player.m_localPlayer.GetSEMan().ModifyAttackStaminaUsage(drain, ref use);
            return use;
        }
        public float GetDrawEitrDrain() => m_shared.m_attack.m_drawEitrDrain;

        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool showSkill = true)
        {
            // This builds a much shorter tooltip than the game's, which also lists weight, quality
            // and other rows. qualityLevel only feeds the block rows, and crafting, worldLevel,
            // stackOverride and showSkill are ignored.
            var text = new StringBuilder(item.m_shared.m_description);
            if (item.m_shared.m_useDurability)
                text.AppendFormat("\n$item_durability: <color=orange>{0}</color>/{1}", Mathf.CeilToInt(item.m_durability), Mathf.CeilToInt(item.GetMaxDurability()));
            if (item.IsWeapon()) text.Append(item.GetDamage().GetTooltipString(item.m_shared.m_skillType));
            if (item.m_shared.m_armor > 0f) text.AppendFormat("\n$item_armor: <color=orange>{0}</color>", item.GetArmor());
            if (item.m_shared.m_itemType == ItemType.Shield || item.GetBaseBlockPower(qualityLevel) > 0f) AddBlockTooltip(item, qualityLevel, text);
            if (item.m_shared.m_attack.m_attackStamina > 0f)
                text.AppendFormat("\n$item_staminause: <color=orange>{0}</color>", item.m_shared.m_attack.m_attackStamina);
            if (item.m_shared.m_attack.m_attackEitr > 0f)
                text.AppendFormat("\n$item_eitruse: <color=orange>{0}</color>", item.m_shared.m_attack.m_attackEitr);
            return text.ToString();
        }

        public static void AddBlockTooltip(ItemData item, int qualityLevel, StringBuilder text)
        {
            text.AppendFormat("\n$item_blockarmor: <color=orange>{0}</color> <color=yellow>({1})</color>",
                Mathf.RoundToInt(item.GetBaseBlockPower(qualityLevel)), Mathf.RoundToInt(item.GetBlockPowerTooltip(qualityLevel)));
            text.AppendFormat("\n$item_blockforce: <color=orange>{0}</color>", item.GetDeflectionForce(qualityLevel));
            if (item.m_shared.m_timedBlockBonus > 1f)
                text.AppendFormat("\n$item_parrybonus: <color=orange>{0}x</color>", item.m_shared.m_timedBlockBonus);
            text.Append(SE_Stats.GetDamageModifiersTooltipString(item.m_shared.m_damageModifiers));
        }
    }
}

// Items in a grid of slots.
public class Inventory
{
    public string m_name;
    public Sprite m_bkg;
    public int m_width, m_height;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItemsInGridOrder()
    {
        var items = new List<ItemDrop.ItemData>(m_inventory);
        items.Sort((a, b) => a.m_gridPos.y != b.m_gridPos.y ? a.m_gridPos.y.CompareTo(b.m_gridPos.y) : a.m_gridPos.x.CompareTo(b.m_gridPos.x));
        return items;
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public float GetTotalWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) weight += item.m_shared.m_weight * item.m_stack;
        return weight;
    }

    // Puts the item in the first free slot.
    public bool AddItem(ItemDrop.ItemData item)
    {
        // The game's Inventory first tops up an existing stack of the same item. This stub always
        // places the item in a new slot, scanning row by row, and never merges stacks. A full grid
        // returns false.
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (!m_inventory.Exists(i => i.m_gridPos.x == x && i.m_gridPos.y == y))
                {
                    item.m_gridPos = new Vector2Int(x, y);
                    m_inventory.Add(item);
                    return true;
                }
        return false;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }
}
