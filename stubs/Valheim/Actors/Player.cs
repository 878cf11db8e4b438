// Stand-in for the game Valheim (Player): lets the plug-in run here; not the game.
using System.Collections.Generic;
using UnityEngine;

// The player: food, stamina, eitr and adrenaline, skills, input, dodge, guardian power and the saved character.
public class Player : Humanoid
{
    public class MinorActionData
    {
        public enum ActionType { Equip, Unequip, Reload, Eat }

        public ActionType m_type;
        public ItemDrop.ItemData m_item;
        public float m_duration;
        public float m_time;
        public float m_staminaDrain;
        public float m_eitrDrain;
    }

    public class Food
    {
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health, m_stamina, m_eitr;
    }

    public static Player m_localPlayer;
    public static List<Player> s_players = new List<Player>();
    public static int s_animatorTagMinorAction = Animator.StringToHash("minoraction");

    public string m_playerName = "Player";
    public long m_playerID;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public Skills m_skills;
    public HashSet<string> m_uniques = new HashSet<string>();
    public List<Food> m_foods = new List<Food>();
    public List<MinorActionData> m_actionQueue = new List<MinorActionData>();

    public float m_baseHP = 25f, m_baseStamina = 50f;
    public float m_stamina, m_maxStamina, m_eitr, m_maxEitr, m_adrenaline;
    public float m_maxAdrenaline = 100f;
    public float m_staminaRegen = 5f, m_staminaRegenDelay = 1f, m_staminaRegenTimer;
    public float m_eitrRegen = 2f, m_eitrRegenDelay = 1f, m_eitrRegenTimer;
    public float m_healthRegenTimer;
    public float m_runStaminaDrain = 10f;
    public float m_dodgeStaminaUsage = 10f;
    public float m_maxCarryWeight = 300f;

    public float m_queuedDodgeTimer;
    public Vector3 m_queuedDodgeDir;
    public bool m_inDodge, m_dodgeInvincible, m_dodgeInvincibleCached, m_beenHitWhileDodging;
    public float m_dodgeTimer;
    public float m_dodgeDuration = 0.7f, m_dodgeInvincibleTime = 0.5f, m_dodgeSpeed = 7f;

    public float m_lookPitch;
    public Sadle m_doodadController;
    public ItemDrop.ItemData m_weaponLoaded;

    public StatusEffect m_guardianPower;
    public int m_guardianPowerHash;
    public float m_guardianPowerCooldown;

    public override void Awake()
    {
        m_faction = Faction.Players;
        base.Awake();
        m_skills = GetComponent<Skills>() ?? gameObject.AddComponent<Skills>();
        m_skills.m_player = this;
        s_players.Add(this);
        m_playerID = 1L + (long)(new System.Random().NextDouble() * long.MaxValue / 2);
        if (!m_nview.IsValid()) return;
        UpdateFoodValues();
        m_stamina = m_maxStamina;
        m_eitr = m_maxEitr;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    // The local player reads its controls; everyone's frame work runs in the fixed step.
    public void Update()
    {
        // The game reads keys and mouse through a separate player controller. Here the local
        // player polls ZInput itself and passes a zero mouse delta at every frame, so the view
        // never turns from input.
        if (this != m_localPlayer || IsDead()) return;
        bool take = TakeInput();
        Vector3 move = Vector3.zero;
        if (take)
        {
            if (ZInput.GetButton("Forward")) move += Vector3.forward;
            if (ZInput.GetButton("Backward")) move += Vector3.back;
            if (ZInput.GetButton("Left")) move += Vector3.left;
            if (ZInput.GetButton("Right")) move += Vector3.right;
            move = m_lookYaw * move;
        }
        bool blockHold = take && ZInput.GetButton("Block");
        bool jump = take && ZInput.GetButtonDown("Jump");
        SetControls(move, take && ZInput.GetButtonDown("Attack"), take && ZInput.GetButton("Attack"),
            take && ZInput.GetButtonDown("SecondaryAttack"), take && ZInput.GetButton("SecondaryAttack"),
            take && ZInput.GetButtonDown("Block"), blockHold, jump && !blockHold, take && ZInput.GetButtonDown("Crouch"),
            take && ZInput.GetButton("Run"), false, jump && blockHold);
        SetMouseLook(Vector2.zero);
        if (take && ZInput.GetButtonDown("GP")) StartGuardianPower();
    }

    public override void CustomFixedUpdate(float dt)
    {
        base.CustomFixedUpdate(dt);
        if (IsDead()) return;
        UpdateStats(dt);
        UpdateActionQueue(dt);
        PlayerAttackInput(dt);
        UpdateDodge(dt);
        UpdatePlacement(this == m_localPlayer && TakeInput(), dt);
    }

    public override bool IsPlayer() => true;
    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;
    public Skills GetSkills() => m_skills;

    public static List<Player> GetAllPlayers() => s_players;

    public static void GetPlayersInRange(Vector3 point, float range, List<Player> players)
    {
        foreach (Player player in s_players)
            if (player != null && Vector3.Distance(player.transform.position, point) < range) players.Add(player);
    }

    /// <summary>
    /// The game's check also withholds input while other panels are open, such as the map and the
    /// game menu. This stub looks only at the console, inventory, build menu, chat and text input.
    /// </summary>
    public bool TakeInput() =>
        !Console.IsVisible() && !InventoryGui.IsVisible() && !Hud.IsPieceSelectionVisible() &&
        !(Chat.instance != null && Chat.instance.HasFocus()) &&
        !(TextInput.instance != null && TextInput.instance.m_panel.activeSelf);

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public void OnSpawned()
    {
        m_nview.GetZDO().Set(ZDOVars.s_spawnTime, ZNet.instance != null ? ZNet.instance.GetTime().Ticks : 0L);
    }

    // ---- skills ----

    public override float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);
    public float GetSkillLevel(Skills.SkillType skill) => m_skills.GetSkillLevel(skill);
    public override float GetRandomSkillFactor(Skills.SkillType skill) => m_skills.GetRandomSkillFactor(skill);
    public override void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);

    // ---- food, stamina, eitr, adrenaline ----

    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = m_baseHP;
        stamina = m_baseStamina;
        eitr = 0f;
        // Each meal adds its full health, stamina and eitr until its time runs out and UpdateStats
        // drops it. In the game, a meal's values shrink as its time runs down.
        foreach (Food food in m_foods)
        {
            hp += food.m_health;
            stamina += food.m_stamina;
            eitr += food.m_eitr;
        }
    }

    private void UpdateFoodValues()
    {
        GetTotalFoodValue(out float hp, out float stamina, out float eitr);
        if (Mathf.Abs(hp - GetMaxHealth()) > 0.001f) SetMaxHealth(hp);
        if (GetHealth() > hp) SetHealth(hp);
        m_maxStamina = stamina;
        m_maxEitr = eitr;
        m_stamina = Mathf.Min(m_stamina, m_maxStamina);
        m_eitr = Mathf.Min(m_eitr, m_maxEitr);
    }

    public override void SetupMaxHealth()
    {
        GetTotalFoodValue(out float hp, out _, out _);
        SetMaxHealth(hp);
    }

    private void UpdateStats(float dt)
    {
        foreach (Food food in m_foods.ToArray())
        {
            food.m_time -= dt;
            if (food.m_time <= 0f) m_foods.Remove(food);
        }
        UpdateFoodValues();

        m_staminaRegenTimer -= dt;
        if (m_staminaRegenTimer <= 0f && m_stamina < m_maxStamina)
        {
            float regen = m_staminaRegen;
            m_seman.ModifyStaminaRegen(ref regen);
            m_stamina = Mathf.Min(m_maxStamina, m_stamina + regen * dt);
        }
        m_eitrRegenTimer -= dt;
        if (m_eitrRegenTimer <= 0f && m_eitr < m_maxEitr)
        {
            float regen = m_eitrRegen;
            m_seman.ModifyEitrRegen(ref regen);
            m_eitr = Mathf.Min(m_maxEitr, m_eitr + regen * dt);
        }
        m_healthRegenTimer += dt;
        if (m_healthRegenTimer >= 10f)
        {
            m_healthRegenTimer = 0f;
            float multiplier = 1f;
            m_seman.ModifyHealthRegen(ref multiplier);
            if (GetHealth() < GetMaxHealth()) Heal(GetMaxHealth() * 0.05f * multiplier, true);
        }
        m_guardianPowerCooldown = Mathf.Max(0f, m_guardianPowerCooldown - dt);
    }

    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public override bool HaveStamina(float amount = 0f) => m_stamina > amount;

    public override void UseStamina(float stamina)
    {
        if (stamina <= 0f) return;
        m_stamina = Mathf.Max(0f, m_stamina - stamina);
        m_staminaRegenTimer = m_staminaRegenDelay;
    }

    public override void AddStamina(float v) => m_stamina = Mathf.Clamp(m_stamina + v, 0f, m_maxStamina);

    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
    public override bool HaveEitr(float amount = 0f) => m_eitr > amount;

    public override void UseEitr(float eitr)
    {
        if (eitr <= 0f) return;
        m_eitr = Mathf.Max(0f, m_eitr - eitr);
        m_eitrRegenTimer = m_eitrRegenDelay;
    }

    // Whether the eitr is there to spend; flashes the empty bar when it is not. The caller pays.
    public bool TryUseEitr(float eitr)
    {
        if (eitr <= 0f || HaveEitr(eitr)) return true;
        if (Hud.instance != null) Hud.instance.EitrBarEmptyFlash();
        return false;
    }

    public override void AddEitr(float v) => m_eitr = Mathf.Clamp(m_eitr + v, 0f, m_maxEitr);

    public float GetAdrenaline() => m_adrenaline;
    public float GetMaxAdrenaline() => m_maxAdrenaline;

    // At the top the adrenaline is spent and starts over.
    public void AddAdrenaline(float v)
    {
        m_seman.ModifyAdrenaline(v, ref v);
        float max = GetMaxAdrenaline();
        m_adrenaline = Mathf.Max(0f, m_adrenaline + v);
        if (max > 0f && m_adrenaline >= max) m_adrenaline = 0f;
    }

    // Crouching hides the player: half the sight range untrained, a fifth at full Sneak skill; status effects change it.
    public float GetStealthFactor()
    {
        if (!IsCrouching()) return 1f;
        float stealth = Mathf.Lerp(0.5f, 0.2f, GetSkillFactor(Skills.SkillType.Sneak));
        m_seman.ModifyStealth(stealth, ref stealth);
        return Mathf.Clamp01(stealth);
    }

    public float GetMaxCarryWeight()
    {
        float limit = m_maxCarryWeight;
        m_seman.ModifyMaxCarryWeight(m_maxCarryWeight, ref limit);
        return limit;
    }

    public bool IsEncumbered() => m_inventory.GetTotalWeight() > GetMaxCarryWeight();

    public override bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item.m_shared.m_food <= 0f && item.m_shared.m_foodStamina <= 0f && item.m_shared.m_foodEitr <= 0f)
            return base.ConsumeItem(inventory, item, checkWorldLevel);
        // The game lets a food be eaten again once enough of its time has passed. This stub
        // refuses any food whose name is already among the meals, however little time is left, and
        // still caps meals at three.
        if (m_foods.Exists(f => f.m_item.m_shared.m_name == item.m_shared.m_name) || m_foods.Count >= 3) return false;
        m_foods.Add(new Food { m_item = item, m_time = item.m_shared.m_foodBurnTime, m_health = item.m_shared.m_food, m_stamina = item.m_shared.m_foodStamina, m_eitr = item.m_shared.m_foodEitr });
        inventory?.RemoveItem(item, 1);
        UpdateFoodValues();
        return true;
    }

    public override float GetEquipmentMovementModifier()
    {
        float modifier = 0f;
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem })
            if (item != null) modifier += item.m_shared.m_movementModifier;
        return modifier;
    }

    public override float GetAttackSpeedFactorMovement() => base.GetAttackSpeedFactorMovement() * (InMinorActionSlowdown() ? 0.5f : 1f);

    public override bool CheckRun(Vector3 moveDir, float dt)
    {
        bool run = base.CheckRun(moveDir, dt);
        if (!run) return false;
        float drain = m_runStaminaDrain * dt;
        m_seman.ModifyRunStaminaDrain(drain, ref drain);
        if (!HaveStamina(drain)) return m_running = false;
        UseStamina(drain);
        // Sprinting drops the queued minor actions.
        ClearActionQueue();
        return true;
    }

    // ---- minor actions: equipping, eating and reloading ----

    public bool InMinorAction() => m_actionQueue.Count > 0;
    public bool InMinorActionSlowdown() => m_actionQueue.Count > 0 && m_actionQueue[0].m_type != MinorActionData.ActionType.Unequip;
    public void ClearActionQueue() => m_actionQueue.Clear();
    public override bool IsWeaponLoaded() => m_weaponLoaded != null && m_weaponLoaded == GetCurrentWeapon();
    public override void ResetLoadedWeapon() => m_weaponLoaded = null;

    public void QueueReloadAction()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null || !weapon.m_shared.m_attack.m_requiresReload || IsWeaponLoaded()) return;
        if (m_actionQueue.Exists(a => a.m_type == MinorActionData.ActionType.Reload)) return;
        m_actionQueue.Add(new MinorActionData
        {
            m_type = MinorActionData.ActionType.Reload, m_item = weapon, m_duration = weapon.GetWeaponLoadingTime(),
            m_staminaDrain = weapon.m_shared.m_attack.m_reloadStaminaDrain, m_eitrDrain = weapon.m_shared.m_attack.m_reloadEitrDrain,
        });
    }

    // Using an item from the inventory: equipment goes on or off, a consumable is eaten or drunk, each as a
    // minor action that takes effect when it ends.
    public void UseItem(ItemDrop.ItemData item)
    {
        bool eat = item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable;
        m_actionQueue.Add(new MinorActionData
        {
            m_type = eat ? MinorActionData.ActionType.Eat : IsItemEquiped(item) ? MinorActionData.ActionType.Unequip : MinorActionData.ActionType.Equip,
            m_item = item, m_duration = eat ? 1f : item.m_shared.m_equipDuration,
        });
        PlayMinorAction();
    }

    private void UpdateActionQueue(float dt)
    {
        if (m_actionQueue.Count > 0) RunMinorAction(m_actionQueue[0], dt);
        PlayMinorAction();
    }

    private void RunMinorAction(MinorActionData action, float dt)
    {
        if (action.m_time == 0f)
        {
            UseStamina(action.m_staminaDrain);
            UseEitr(action.m_eitrDrain);
        }
        action.m_time += dt;
        if (action.m_time < action.m_duration) return;
        m_actionQueue.RemoveAt(0);
        switch (action.m_type)
        {
            case MinorActionData.ActionType.Reload: m_weaponLoaded = action.m_item; break;
            case MinorActionData.ActionType.Equip: EquipItem(action.m_item); break;
            case MinorActionData.ActionType.Unequip: UnequipItem(action.m_item); break;
            case MinorActionData.ActionType.Eat: ConsumeItem(m_inventory, action.m_item); break;
        }
    }

    // The upper-body layer (1) plays the running action: eating, or a draw from the hip for one-handed items and
    // shields, else a change of equipment ending in its exit for the last quarter. Reloads and unequips play none.
    private void PlayMinorAction()
    {
        if (m_animator == null) return;
        MinorActionData action = m_actionQueue.Count > 0 ? m_actionQueue[0] : null;
        string state = "idle";
        if (action?.m_type == MinorActionData.ActionType.Eat) state = "eat";
        else if (action?.m_type == MinorActionData.ActionType.Equip)
            state = action.m_item.m_shared.m_itemType is ItemDrop.ItemData.ItemType.OneHandedWeapon or ItemDrop.ItemData.ItemType.Shield or ItemDrop.ItemData.ItemType.Torch
                ? "equip_hip" : action.m_time < action.m_duration * 0.75f ? "Changing equipment" : "EquipExit";
        m_animator.Play(state, 1);
    }

    // ---- controls ----

    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold, bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge)
    {
        if (IsAttached() && m_doodadController != null)
        {
            m_doodadController.ApplyControlls(movedir, m_lookDir, run, autoRun, blockHold);
            return;
        }
        m_moveDir = movedir;
        m_run = run;
        m_attack = attack;
        m_attackHold = attackHold;
        m_secondaryAttack = secondaryAttack;
        m_secondaryAttackHold = secondaryAttackHold;
        m_blocking = blockHold;
        if (crouch) m_crouchToggled = !m_crouchToggled;
        if (dodge)
        {
            m_queuedDodgeTimer = 0.5f;
            m_queuedDodgeDir = movedir;
        }
    }

    public void SetMouseLook(Vector2 mouseLook)
    {
        m_lookYaw *= Quaternion.Euler(0f, mouseLook.x, 0f);
        m_lookPitch = Mathf.Clamp(m_lookPitch - mouseLook.y, -89f, 89f);
        m_lookDir = m_lookYaw * Quaternion.Euler(m_lookPitch, 0f, 0f) * Vector3.forward;
    }

    public override bool IsAttached() => m_doodadController != null;

    public void PlayerAttackInput(float dt)
    {
        if (InPlaceMode()) return;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon.m_shared.m_attack.m_requiresReload && !IsWeaponLoaded() && !InAttack()) QueueReloadAction();
        if (weapon.m_shared.m_attack.m_bowDraw)
        {
            if (m_attackHold && !InAttack()) UpdateAttackBowDraw(weapon, dt);
            else if (m_attackDrawTime > 0f)
            {
                StartAttack(null, false);
                m_attackDrawTime = 0f;
            }
            return;
        }
        if (m_attack && StartAttack(null, false)) m_attack = false;
        if (m_secondaryAttack && StartAttack(null, true)) m_secondaryAttack = false;
    }

    public void UpdateAttackBowDraw(ItemDrop.ItemData weapon, float dt)
    {
        float stamina = weapon.GetDrawStaminaDrain() * dt;
        float eitr = weapon.GetDrawEitrDrain() * dt;
        if (m_attackDrawTime > 0f && ((stamina > 0f && !HaveStamina(stamina)) || (eitr > 0f && !HaveEitr(eitr)))) return;
        UseStamina(stamina);
        UseEitr(eitr);
        m_attackDrawTime += dt;
    }

    public bool InPlaceMode() => m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Tool;

    // Building wears the tool a little with every piece placed.
    public void UpdatePlacement(bool takeInput, float dt)
    {
        // The game's build mode places pieces from a ghost and takes their resources. This stub
        // only consumes the attack press and wears the tool's durability by its use drain, floored
        // at zero.
        if (!InPlaceMode() || !takeInput || !m_attack) return;
        m_attack = false;
        ItemDrop.ItemData tool = m_rightItem;
        if (tool.m_shared.m_useDurability) tool.m_durability = Mathf.Max(0f, tool.m_durability - tool.m_shared.m_useDurabilityDrain);
    }

    // ---- dodge ----

    public override bool InDodge() => m_inDodge;
    public override bool IsDodgeInvincible() => m_dodgeInvincible;

    public override void OnDodgedHit()
    {
        if (m_inDodge) m_beenHitWhileDodging = true;
    }

    public float GetDodgeStaminaUse()
    {
        float use = m_dodgeStaminaUsage;
        m_seman.ModifyDodgeStaminaUsage(m_dodgeStaminaUsage, ref use);
        return use;
    }

    public void UpdateDodge(float dt)
    {
        m_queuedDodgeTimer -= dt;
        if (m_queuedDodgeTimer > 0f && !m_inDodge && !InAttack() && !IsStaggering() && !IsAttached())
        {
            float use = GetDodgeStaminaUse();
            if (HaveStamina(use))
            {
                ClearActionQueue();
                m_queuedDodgeTimer = 0f;
                m_inDodge = true;
                m_dodgeTimer = 0f;
                m_beenHitWhileDodging = false;
                if (m_queuedDodgeDir.sqrMagnitude < 0.01f) m_queuedDodgeDir = -m_lookDir;
                m_queuedDodgeDir.y = 0f;
                UseStamina(use);
                AddNoise(5f);
                if (m_zanim != null) m_zanim.SetTrigger("dodge");
            }
            else Message(MessageHud.MessageType.Center, "$msg_stamina");
        }
        if (m_inDodge)
        {
            m_dodgeTimer += dt;
            AddRootMotion(m_queuedDodgeDir.normalized * m_dodgeSpeed);
            m_dodgeInvincible = m_dodgeTimer < m_dodgeInvincibleTime;
            if (m_dodgeTimer >= m_dodgeDuration) m_inDodge = m_dodgeInvincible = false;
        }
        if (m_dodgeInvincibleCached != m_dodgeInvincible)
        {
            m_dodgeInvincibleCached = m_dodgeInvincible;
            m_nview.GetZDO().Set(ZDOVars.s_dodgeinv, m_dodgeInvincible);
        }
    }

    // ---- armor wear ----

    public override void DamageArmorDurability(HitData hit)
    {
        float damage = hit.m_damage.GetTotalBlockableDamage();
        var worn = new List<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in new[] { m_chestItem, m_legItem, m_helmetItem, m_shoulderItem })
            if (item != null && item.m_shared.m_useDurability) worn.Add(item);
        if (damage <= 0f || worn.Count == 0) return;
        ItemDrop.ItemData piece = worn[Random.Range(0, worn.Count)];
        piece.m_durability = Mathf.Max(0f, piece.m_durability - damage * 0.5f);
    }

    // ---- guardian power ----

    public void SetGuardianPower(string name)
    {
        m_guardianPower = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(name.GetStableHashCode()) : null;
        m_guardianPowerHash = m_guardianPower != null ? name.GetStableHashCode() : 0;
    }

    public string GetGuardianPowerName() => m_guardianPower != null ? m_guardianPower.name : "";

    public void GetGuardianPowerHUD(out StatusEffect se, out float cooldown)
    {
        se = m_guardianPower;
        cooldown = m_guardianPowerCooldown;
    }

    public bool StartGuardianPower()
    {
        if (m_guardianPower == null) return false;
        if (m_guardianPowerCooldown > 0f)
        {
            Message(MessageHud.MessageType.Center, "$hud_powernotready");
            return false;
        }
        return ActivateGuardianPower();
    }

    public bool ActivateGuardianPower()
    {
        if (m_guardianPower == null || m_guardianPowerCooldown > 0f) return false;
        m_guardianPowerCooldown = m_guardianPower.m_cooldown;
        var players = new List<Player>();
        GetPlayersInRange(transform.position, 10f, players);
        foreach (Player player in players) player.GetSEMan().AddStatusEffect(m_guardianPowerHash, true);
        return true;
    }

    public bool HaveUniqueKey(string name) => m_uniques.Contains(name);
    public void AddUniqueKey(string name) => m_uniques.Add(name);

    // ---- the saved character ----

    public void Save(ZPackage pkg)
    {
        // This writes only a small part of the game's character save, which also holds the
        // inventory, health, known recipes and more. Load reads back exactly these fields in this
        // order.
        pkg.Write(1);
        pkg.Write(m_playerID);
        pkg.Write(m_playerName);
        pkg.Write(m_customData.Count);
        foreach (KeyValuePair<string, string> pair in m_customData)
        {
            pkg.Write(pair.Key);
            pkg.Write(pair.Value);
        }
        pkg.Write(m_uniques.Count);
        foreach (string key in m_uniques) pkg.Write(key);
        pkg.Write(GetGuardianPowerName());
        pkg.Write(m_guardianPowerCooldown);
        m_skills.Save(pkg);
    }

    public void Load(ZPackage pkg)
    {
        pkg.ReadInt();
        m_playerID = pkg.ReadLong();
        m_playerName = pkg.ReadString();
        m_customData.Clear();
        for (int i = pkg.ReadInt(); i > 0; i--) m_customData[pkg.ReadString()] = pkg.ReadString();
        m_uniques.Clear();
        for (int i = pkg.ReadInt(); i > 0; i--) m_uniques.Add(pkg.ReadString());
        string power = pkg.ReadString();
        if (power.Length > 0) SetGuardianPower(power);
        m_guardianPowerCooldown = pkg.ReadSingle();
        m_skills.Load(pkg);
    }
}
