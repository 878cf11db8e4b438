using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    /// <summary>
    /// Accumulates one TalentDefinition. Register() finalises effects and connections and hands it
    /// to TalentRegistry.
    /// </summary>
    public sealed class TalentBuilder
    {
        public TalentBuilder(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("Talent id must not be empty.", nameof(id));
            _def = new TalentDefinition { Id = id };
        }

        // ------------------------------------------------------------------
        // Node metadata
        // ------------------------------------------------------------------

        public TalentBuilder Wheel(string wheelId) { _def.WheelId = wheelId ?? "main_wheel"; return this; }
        public TalentBuilder Sector(string sectorId) { _def.SectorId = sectorId ?? ""; return this; }
        public TalentBuilder Ring(int ring) { _def.Ring = ring; return this; }
        public TalentBuilder Slot(SlotAnchor anchor, int steps) { _def.Anchor = anchor; _def.Steps = steps; return this; }

        /// <summary>
        /// Continuous placement: exact spot on the wheel, independent of the grid.
        /// ring = wheel radius (1, 2, 3...). offset = signed raw position along that ring's arc.
        /// </summary>
        public TalentBuilder At(float ring, float offset) { _def.PosRing = ring; _def.PosOffset = offset; return this; }

        /// <summary>
        /// Cluster identity: nodes sharing a groupId render as one puzzle piece.
        /// hub = true for the connector node of its piece.
        /// </summary>
        public TalentBuilder Group(string groupId, bool hub)
        {
            _def.GroupId = groupId ?? string.Empty;
            _def.GroupHub = hub;
            return this;
        }

        public TalentBuilder Name(string nameKey) { _def.NameKey = nameKey ?? ""; return this; }
        public TalentBuilder Desc(string descKey) { _def.DescKey = descKey ?? ""; return this; }
        public TalentBuilder Icon(string iconKey) { _def.IconKey = iconKey; return this; }
        /// <summary>
        /// Values below 1 become 1.
        /// </summary>
        public TalentBuilder MaxRank(int maxRank) { _def.MaxRank = Math.Max(1, maxRank); return this; }
        public TalentBuilder Tier(NodeTier tier) { _def.Tier = tier; return this; }

        // ------------------------------------------------------------------
        // Connection helpers (used when no explicit ConnectionRoot is set)
        // ------------------------------------------------------------------

        /// <summary>
        /// Connect to an unlocked talent of at least the given rank.
        /// Conjunctive with other connections (ConnectedTo + ConnectsSkill = AND).
        /// </summary>
        public TalentBuilder ConnectedTo(string talentId, int rank = 1)
        {
            // All ConnectedTo and ConnectsSkill atoms are ANDed in Register unless Connections()
            // supplied a root.
            _connAtoms.Add(Req.Talent(talentId, rank));
            return this;
        }

        /// <summary>
        /// Connect to a skill level.
        /// </summary>
        public TalentBuilder ConnectsSkill(string skillType, float level)
        {
            _connAtoms.Add(Req.Skill(skillType, level));
            return this;
        }

        /// <inheritdoc cref="ConnectsSkill(string,float)"/>
        public TalentBuilder ConnectsSkill(Skills.SkillType skillType, float level)
        {
            _connAtoms.Add(Req.Skill(skillType, level));
            return this;
        }

        /// <summary>
        /// Advanced: supply a pre-built expression tree.
        /// Overrides all ConnectedTo/ConnectsSkill calls.
        /// </summary>
        public TalentBuilder Connections(ConnectionExpr root)
        {
            // The collected atoms are kept but ignored by Register while this root is set.
            _connRoot = root;
            return this;
        }

        // ------------------------------------------------------------------
        // Effects
        // ------------------------------------------------------------------

        public TalentBuilder Effect(ITalentEffect effect)
        {
            // Null effects are ignored.
            if (effect != null) _effects.Add(effect);
            return this;
        }

        // ------------------------------------------------------------------
        // Registration
        // ------------------------------------------------------------------

        public TalentDefinition Register()
        {
            // Finalise effects
            _def.Effects = _effects.ToArray();

            // Resolve connection tree
            if (_connRoot != null)
            {
                // Precedence: explicit root, then a single atom, then all atoms ANDed, then no
                // root.
                _def.ConnectionRoot = _connRoot;
            }
            else if (_connAtoms.Count == 1)
            {
                _def.ConnectionRoot = _connAtoms[0];
            }
            else if (_connAtoms.Count > 1)
            {
                _def.ConnectionRoot = new ConnectionAll(_connAtoms);
            }
            else
            {
                _def.ConnectionRoot = null; // root — always unlocked
            }

            // Effects and connections are copied into the definition only at this point. Builder
            // calls made afterwards do not reach it.
            TalentRegistry.Register(_def);
            return _def;
        }

        // ------------------------------------------------------------------
        // Private state
        // ------------------------------------------------------------------

        private readonly TalentDefinition _def;
        private readonly List<ConnectionExpr> _connAtoms = new List<ConnectionExpr>();
        private ConnectionExpr _connRoot = null;
        private readonly List<ITalentEffect> _effects = new List<ITalentEffect>();
    }
}
