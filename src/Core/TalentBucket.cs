/*
 * Collects talent drafts for one sector of a wheel, then lays them out and registers them in one
 * pass. RingScope adds drafts to a chosen ring and returns a NodeBuilder, which records From
 * references, slot hints and other settings on the draft and forwards the rest to the draft's
 * TalentBuilder. Nothing is registered until RegisterAll runs. It resolves every From reference to
 * a full id, then goes ring by ring in ascending order, sorting drafts by a target position and
 * giving each a step on its ring, and only then applies slots and registers each builder. Bucket
 * defaults for rank and tier are read when a draft is added, so they must be set before the Add
 * calls they should affect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talents.Shared;
using TalentTree;

namespace Core
{
    public sealed class TalentBucket
    {
        private TalentBucket(string sectorId, string wheelId)
        {
            // A null sector becomes the empty string and a blank wheel id falls back to
            // main_wheel, so both are non-null for the ids, keys and messages built from them
            // later.
            _sectorId = sectorId ?? "";
            _wheelId = string.IsNullOrWhiteSpace(wheelId) ? "main_wheel" : wheelId;
        }

        public static TalentBucket ForSector(string sectorId, string wheelId = "main_wheel")
        {
            // An unregistered sector only logs a warning; the bucket is still created and can
            // register talents.
            if (!SectorRegistry.Exists(sectorId))
                Plugin.Log.LogWarning(
                    $"TalentBucket.ForSector(\"{sectorId}\"): sector not registered. " +
                    $"Call SectorRegistry.Register(\"{sectorId}\") first.");

            return new TalentBucket(sectorId, wheelId);
        }

        internal string SectorId => _sectorId;

        public TalentBucket DefaultRank(int maxRank)
        {
            // Ranks below 1 are raised to 1. Only drafts added after this call pick up the value,
            // because AddDraft copies it into each builder at add time.
            _defaultMaxRank = Math.Max(1, maxRank);
            return this;
        }

        public TalentBucket DefaultTier(NodeTier tier)
        {
            // Like DefaultRank, this applies only to drafts added afterwards; Mid and Minor nodes
            // replace it with their own tier in any case.
            _defaultTier = tier;
            return this;
        }

        /// <summary>
        /// Each call returns a fresh struct bound to this bucket, so several scopes for the same
        /// ring all add to the same draft list.
        /// </summary>
        public RingScope Ring(int ring) => new RingScope(this, ring);

        /// <summary>Next auto-minor counter for an idPrefix. Resets when bucket is recreated.</summary>
        internal int NextMinorCounter(string idPrefix)
        {
            // A missing prefix leaves counter at 0, so the first call for a prefix returns 1 and
            // the next returns 2; each prefix counts on its own.
            _minorCounters.TryGetValue(idPrefix, out int counter);
            _minorCounters[idPrefix] = ++counter;
            return counter;
        }

        public void RegisterAll()
        {
            // With no drafts there is nothing to resolve, place or register.
            if (_byRing.Count == 0) return;

            // Short and full ids are all mapped before any reference is resolved, so From() may
            // name talents added later or on any ring of this bucket.
            var idLookup = BuildIdLookup();

            // Resolve all From() references into explicit connection expressions.
            foreach (int ring in _byRing.Keys.OrderBy(r => r))
                foreach (DraftTalent d in _byRing[ring])
                    ResolveConnections(d, idLookup);

            // Outside-in sort and auto-placement, per ring.
            var finalStepsMap = new Dictionary<string, int>();
            // Rings are handled in ascending order and finalStepsMap grows ring by ring, so a
            // draft's target can only use neighbours on rings placed before its own; neighbours on
            // the same or later rings are not yet in the map.
            foreach (int ring in _byRing.Keys.OrderBy(r => r))
            {
                var drafts = _byRing[ring];
                if (drafts.Count == 0) continue;

                // Targets for the whole ring are computed before any step of this ring is
                // assigned, so they depend only on hints, earlier rings and insertion order.
                foreach (var d in drafts) d.Target = ComputeTarget(d, finalStepsMap);

                // Ties on target fall back to insertion order, which keeps the result
                // deterministic.
                drafts.Sort((a, b) =>
                {
                    int cmp = a.Target.CompareTo(b.Target);
                    return cmp != 0 ? cmp : a.InsertionIndex.CompareTo(b.InsertionIndex);
                });

                // Spine lanes claimed by explicit hints, including those set by At(), are reserved
                // so that auto-placed drafts skip them; hints on other anchors do not block Spine
                // lanes.
                var reservedSteps = new HashSet<int>();
                foreach (var d in drafts)
                    if (d.StepsHint.HasValue && d.Anchor == SlotAnchor.Spine)
                        reservedSteps.Add(d.StepsHint.Value);

                // One enumerator per ring walks lanes 0, +2, -2, +4, -4 and onward, and each draft
                // without a hint takes the next free lane in sorted order. Example: with lane +2
                // reserved, three auto drafts get 0, -2 and +4.
                using var stepEnum = LanesOutward().GetEnumerator();
                foreach (var d in drafts)
                {
                    if (d.StepsHint.HasValue)
                    {
                        // A hinted draft keeps its step even if another hint uses the same one;
                        // such clashes are reported by the collision check below.
                        d.FinalSteps = d.StepsHint.Value;
                    }
                    else
                    {
                        // The lane sequence never ends, so MoveNext never stops the loop early;
                        // the loop only skips reserved lanes.
                        while (stepEnum.MoveNext() && reservedSteps.Contains(stepEnum.Current)) { }
                        d.FinalSteps = stepEnum.Current;
                        // Reserving the chosen lane keeps later drafts of this ring off it.
                        reservedSteps.Add(d.FinalSteps);
                    }

                    // Recorded so that drafts on later rings can centre on this step.
                    finalStepsMap[d.Id] = d.FinalSteps;
                }

                // Detect slot collisions
                var usedSlots = new Dictionary<(SlotAnchor, int), string>();
                foreach (var d in drafts)
                {
                    // Free nodes placed with At() are not checked for collisions.
                    if (d.Free) continue;
                    var key = (d.Anchor, d.FinalSteps);
                    // A collision is only logged; both drafts keep their slot and are still
                    // registered. The format prints steps as +2, -2 or 0.
                    if (usedSlots.TryGetValue(key, out string existingId))
                        Plugin.Log.LogError(
                            $"Slot collision in '{_sectorId}' ring {ring}: '{d.ShortId}' and " +
                            $"'{existingId}' both sit on {d.Anchor} {d.FinalSteps:+#;-#;0}.");
                    else
                        usedSlots[key] = d.ShortId;
                }
            }

            // Apply slot, register
            foreach (int ring in _byRing.Keys.OrderBy(r => r))
                foreach (DraftTalent d in _byRing[ring])
                {
                    // Auto-placed drafts get their slot here; for hinted drafts this repeats the
                    // slot they already set.
                    d.Builder.Slot(d.Anchor, d.FinalSteps);
                    // Registration waits until every ring is placed, then runs ring by ring in
                    // ascending order.
                    d.Builder.Register();
                }
        }

        // ------------------------------------------------------------------
        // Internals
        // ------------------------------------------------------------------

        internal DraftTalent AddDraft(int ring, string shortId, string name, string desc)
        {
            // A blank id throws at once rather than at registration.
            if (string.IsNullOrWhiteSpace(shortId))
                throw new ArgumentException("Talent id must not be empty.", nameof(shortId));

            string fullId = TalentIds.Build(_sectorId, shortId);

            // The builder takes the bucket's current defaults. Without a name or description it
            // gets keys built from sector and short id: sector bushcraft and id st2 give
            // tt_bushcraft_st2_name and tt_bushcraft_st2_desc.
            var builder = Talent.New(fullId)
                .Wheel(_wheelId)
                .Sector(_sectorId)
                .Ring(ring)
                .Name(name ?? $"tt_{_sectorId}_{shortId}_name")
                .Desc(desc ?? $"tt_{_sectorId}_{shortId}_desc")
                .MaxRank(_defaultMaxRank)
                .Tier(_defaultTier);

            // InsertionIndex counts across all rings of the bucket and serves in RegisterAll as
            // the tie-breaker and as the fallback target.
            var draft = new DraftTalent
            {
                Id = fullId,
                Ring = ring,
                ShortId = shortId,
                Builder = builder,
                InsertionIndex = _insertionCounter++
            };

            // The ring's list is created on first use.
            if (!_byRing.TryGetValue(ring, out List<DraftTalent> list))
                _byRing.Add(ring, list = new List<DraftTalent>());
            list.Add(draft);

            return draft;
        }

        /// <summary>Maps shorthand ids on this wheel to full ids. Ambiguous names: only the full id resolves.</summary>
        private Dictionary<string, string> BuildIdLookup()
        {
            // Lookups ignore case, so st2 and ST2 count as the same short id.
            var lookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var ambiguous = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Every talent is reachable by its full id, no matter what.
            foreach (var ring in _byRing.Values)
                foreach (var d in ring)
                {
                    // Once a short id is known to be ambiguous, further copies are skipped without
                    // another warning.
                    if (ambiguous.Contains(d.ShortId)) continue;

                    if (lookup.ContainsKey(d.ShortId))
                    {
                        // A second draft with the same short id, on any ring, removes the mapping,
                        // so that short id no longer resolves at all.
                        lookup.Remove(d.ShortId);
                        ambiguous.Add(d.ShortId);
                        Plugin.Log.LogWarning(
                            $"Sector \"{_sectorId}\": shortId \"{d.ShortId}\" exists on multiple rings. " +
                            $"Use full id \"{d.Id}\" in From().");
                    }
                    else
                    {
                        lookup[d.ShortId] = d.Id;
                    }
                }
            // Full ids are added after all short ids and map to themselves, overwriting any
            // short-id entry with the same text.
            foreach (var ring in _byRing.Values)
                foreach (var d in ring)
                    lookup[d.Id] = d.Id;

            return lookup;
        }

        private void ResolveConnections(DraftTalent d, Dictionary<string, string> idLookup)
        {
            // Without From references, the builder's own connection setup is left as it is.
            if (d.FromRefs.Count == 0) return;

            var atoms = new List<ConnectionExpr>();
            foreach (string raw in d.FromRefs)
            {
                string resolved = ResolveRef(raw, idLookup, d.Id);
                // Each reference becomes a requirement of rank 1 on the referenced talent.
                atoms.Add(new ConnectionAtom { Kind = ConnectionKind.TalentRank, TalentId = resolved, Rank = 1 });
                // The resolved ids are kept for placement, where ComputeTarget averages their
                // steps.
                d.ResolvedNeighborIds.Add(resolved);
            }

            // A single reference is used directly; several are wrapped in ConnectionAny, so any
            // one of them satisfies the connection.
            ConnectionExpr expr = atoms.Count == 1 ? atoms[0] : new ConnectionAny(atoms);
            d.Builder.Connections(expr);
        }

        private string ResolveRef(string raw, Dictionary<string, string> idLookup, string sourceTalentId)
        {
            // From() already drops blank strings, so this branch only logs; the blank string is
            // still returned and turned into a connection.
            if (string.IsNullOrWhiteSpace(raw))
            {
                Plugin.Log.LogError($"Empty From() reference on \"{sourceTalentId}\".");
                return raw;
            }

            // Full ids contain dots — always treated as absolute.
            if (raw.Contains("."))
                return raw;

            // Shorthand resolves only if it is unique within this bucket.
            if (idLookup.TryGetValue(raw, out string fullId))
                return fullId;

            // An unresolved reference is logged and returned unchanged, so the draft still gets a
            // connection to that raw id, and ComputeTarget later ignores it because it holds no
            // dot.
            Plugin.Log.LogError(
                $"Cannot resolve From(\"{raw}\") on \"{sourceTalentId}\". " +
                $"No talent with id \"{raw}\" found in sector \"{_sectorId}\".");
            return raw;
        }

        private static IEnumerable<int> LanesOutward()
        {
            // Lanes are even offsets from the centre, so auto-placement never uses odd steps.
            yield return 0;
            int cells = 1;
            while (true)
            {
                yield return +2 * cells;
                yield return -2 * cells;
                cells++;
            }
        }

        private float ComputeTarget(DraftTalent d, Dictionary<string, int> finalStepsById)
        {
            // A hinted draft sorts by its own step.
            if (d.StepsHint.HasValue)
                return d.StepsHint.Value;

            var neighborSteps = new List<int>();
            foreach (string id in d.ResolvedNeighborIds)
            {
                if (string.IsNullOrWhiteSpace(id))
                    continue;

                // Neighbours from other sectors have no step in this bucket and are ignored.
                if (!IsSameSector(id))
                    continue;

                // Only neighbours on rings already placed have a step. Example: placed neighbours
                // at +2 and -4 give a target of -1.
                if (finalStepsById.TryGetValue(id, out int steps))
                    neighborSteps.Add(steps);
            }

            // No same-wheel neighbors: fall back to insertion order so floaters
            // keep their declaration order and naturally spiral outward
            return neighborSteps.Count == 0 ? d.InsertionIndex : (float)neighborSteps.Average();
        }

        private bool IsSameSector(string talentId)
        {
            // The text before the first dot is taken as the sector, and an id with no dot or a
            // leading dot counts as foreign. Example: bushcraft.st2 belongs to sector bushcraft,
            // compared ignoring case.
            int dot = talentId.IndexOf('.');
            if (dot <= 0) return false;
            string sectorPart = talentId.Substring(0, dot);
            return string.Equals(sectorPart, _sectorId, StringComparison.OrdinalIgnoreCase);
        }

        // ------------------------------------------------------------------
        // RingScope (reduces repetitive .Ring(n).Add(...) calls)
        // ------------------------------------------------------------------

        public readonly struct RingScope
        {
            private readonly TalentBucket _bucket;
            private readonly int _ring;

            internal RingScope(TalentBucket bucket, int ring)
            {
                _bucket = bucket;
                _ring = ring;
            }

            public NodeBuilder Add(string id, string name, string desc)
            {
                DraftTalent d = _bucket.AddDraft(_ring, id, name, desc);
                return new NodeBuilder(d, _bucket);
            }

            public NodeBuilder Add(string id)
                => Add(id, null, null);

            public NodeBuilder Add(string id, out TalentRef talentRef)
            {
                NodeBuilder result = Add(id, null, null);
                talentRef = result.Ref;
                return result;
            }

            public NodeBuilder Add(string id, string name, string desc, out TalentRef talentRef)
            {
                NodeBuilder result = Add(id, name, desc);
                talentRef = result.Ref;
                return result;
            }

            public NodeBuilder Mid(string id, string name = null, string desc = null)
            {
                DraftTalent d = _bucket.AddDraft(_ring, id, name, desc);
                // Mid nodes are fixed to the Mid tier with one rank, replacing the bucket
                // defaults; a later Tier or Rank call on the NodeBuilder can still change them.
                d.Builder.Tier(NodeTier.Mid).MaxRank(1);
                return new NodeBuilder(d, _bucket);
            }

            public NodeBuilder Mid(string id, out TalentRef talentRef)
            {
                NodeBuilder result = Mid(id, null, null);
                talentRef = result.Ref;
                return result;
            }

            public NodeBuilder Mid(string id, string name, string desc, out TalentRef talentRef)
            {
                NodeBuilder result = Mid(id, name, desc);
                talentRef = result.Ref;
                return result;
            }

            /// <summary>
            /// Creates a Mid node from a shared MinorType vocabulary.
            /// Its effect is three times the type's per-rank amount.
            /// </summary>
            public NodeBuilder Mid(MinorType type, string id)
            {
                // The icon key is built from sector and prefix, so a prefix hp in sector bushcraft
                // gives mid.bushcraft.hp.
                NodeBuilder b = Mid(id, type.NameKey, type.DescKey)
                    .Icon($"mid.{_bucket._sectorId}.{type.IdPrefix}");

                // Example: an AmountPerRank of 5 gives a bonus of 15. The type's own effect object
                // is not added; its class only picks flat or percent, and a zero amount yields
                // NoOpEffect.
                float tierBonus = type.AmountPerRank * 3f;
                ITalentEffect mainEffect =
                    type.AmountPerRank == 0f ? NoOpEffect.Instance :
                    type.Effect is FlatStatEffect ? new FlatStatEffect(type.CacheKey, tierBonus, 0f) :
                    (ITalentEffect)new PercentStatEffect(type.CacheKey, tierBonus, 0f);

                b.Effect(mainEffect);

                return b;
            }

            public NodeBuilder Mid(Talents.Shared.MidType type, string id)
            {
                NodeBuilder b = Mid(id, type.NameKey, type.DescKey)
                    .Icon(type.IconKey);

                // The MidType's effect is added as it is, and a null effect is dropped by the
                // builder.
                b.Effect(type.Effect);

                return b;
            }

            /// <summary>
            /// Creates a Minor node from a shared MinorType vocabulary.
            /// If id is not provided, uses a monotonic counter (insertion order preserved in layout).
            /// </summary>
            public NodeBuilder Minor(MinorType type, string id = null)
            {
                // A generated id joins prefix and counter, so the first two for prefix hp are hp_1
                // and hp_2; an explicit id does not advance the counter.
                if (id == null)
                    id = $"{type.IdPrefix}_{_bucket.NextMinorCounter(type.IdPrefix)}";

                // A null description key becomes the empty string here, while a null name key
                // falls through to the generated key in AddDraft.
                DraftTalent d = _bucket.AddDraft(_ring, id, type.NameKey, type.DescKey ?? "");
                d.Builder.Tier(NodeTier.Minor).MaxRank(1);

                if (type.Effect != null)
                    d.Builder.Effect(type.Effect);

                return new NodeBuilder(d, _bucket);
            }

            public NodeBuilder Minor(MinorType type, out TalentRef talentRef)
            {
                // Passing a null id selects the generated id.
                NodeBuilder result = Minor(type, null);
                talentRef = result.Ref;
                return result;
            }

            public NodeBuilder Minor(MinorType type, string id, out TalentRef talentRef)
            {
                NodeBuilder result = Minor(type, id);
                talentRef = result.Ref;
                return result;
            }
        }

        // ------------------------------------------------------------------
        // NodeBuilder wraps TalentBuilder
        // ------------------------------------------------------------------

        public sealed class NodeBuilder
        {
            private readonly DraftTalent _draft;
            private readonly TalentBucket _bucket;

            internal NodeBuilder(DraftTalent draft, TalentBucket bucket)
            {
                _draft = draft ?? throw new ArgumentNullException(nameof(draft));
                _bucket = bucket ?? throw new ArgumentNullException(nameof(bucket));
            }

            /// <summary>Full id of this node.</summary>
            public string Id => _draft.Id;

            /// <summary>Typed reference to this node, for From() chaining.</summary>
            public TalentRef Ref => new TalentRef(_draft.Id);

            /// <summary>
            /// Any-one-of connection. Each id may be shorthand (e.g. "st2") or a full id
            /// ("bushcraft.st2"). Shorthand resolves within this wheel; full ids are absolute.
            /// </summary>
            public NodeBuilder From(params string[] neighborIds)
            {
                // References are stored raw and resolved only in RegisterAll. Repeated calls add
                // to the same list, and all the references end up in one any-of expression.
                if (neighborIds != null)
                    foreach (string raw in neighborIds)
                        if (!string.IsNullOrWhiteSpace(raw))
                            _draft.FromRefs.Add(raw);
                return this;
            }

            /// <summary>
            /// Any-one-of connection using typed references. Prefer this over From(string[])
            /// once you have holder fields — the id string is written exactly once.
            /// </summary>
            public NodeBuilder From(params TalentRef[] neighborRefs)
            {
                // Refs with a blank id are skipped.
                if (neighborRefs != null)
                    foreach (TalentRef r in neighborRefs)
                        if (!string.IsNullOrWhiteSpace(r.Id))
                            _draft.FromRefs.Add(r.Id);
                return this;
            }

            /// <summary>Alias for From().</summary>
            public NodeBuilder Requires(params string[] neighborIds) => From(neighborIds);

            /// <summary>Alias for From(TalentRef[]).</summary>
            public NodeBuilder Requires(params TalentRef[] neighborRefs) => From(neighborRefs);

            /// <summary>Set maximum rank. Overrides the bucket default.</summary>
            public NodeBuilder Rank(int maxRank)
            {
                // Values below 1 become 1; this also overrides the single rank that Mid and Minor
                // set.
                _draft.Builder.MaxRank(Math.Max(1, maxRank));
                return this;
            }

            /// <summary>Place this node at an explicit slot on its ring. Bypasses auto-placement.</summary>
            public NodeBuilder Slot(SlotAnchor anchor, int steps = 0)
            {
                // Setting StepsHint takes the draft out of auto-placement, and a Spine anchor also
                // reserves that lane from the ring's auto-placed drafts.
                _draft.Anchor = anchor;
                _draft.StepsHint = steps;
                _draft.Builder.Slot(anchor, steps);
                return this;
            }

            /// <summary>
            /// Continuous placement: this node sits at an exact spot on the wheel.
            /// ring = wheel radius (1, 2, 3...). offset = signed position along that ring's arc.
            /// Not snapped to any spine — use for hub talents or loose organic placement.
            /// </summary>
            public NodeBuilder At(float ring, float offset)
            {
                // A free node still records a Spine anchor and its offset rounded to an int. That
                // reserves the Spine lane and orders the node among the ring's drafts, but the
                // collision check skips it. Math.Round rounds halves to even, so 2.5 gives 2 and
                // 3.5 gives 4.
                _draft.Anchor = SlotAnchor.Spine;
                _draft.StepsHint = (int)Math.Round(offset);
                _draft.Free = true;
                _draft.Builder.At(ring, offset);
                return this;
            }

            /// <summary>Cluster identity: nodes sharing a groupId render as one puzzle piece.</summary>
            public NodeBuilder Group(string groupId, bool hub = false)
            {
                // A plain group id is prefixed with the sector, so camp becomes bushcraft.camp.
                // Ids containing a dot or a pipe are kept as given, and null or empty gives an
                // empty group.
                string full = string.IsNullOrEmpty(groupId) ? string.Empty
                    : (!groupId.Contains(".") && !groupId.Contains("|")) ? _bucket.SectorId + "." + groupId
                    : groupId;
                _draft.Builder.Group(full, hub);
                return this;
            }

            // ------------------------------------------------------------------
            // TalentBuilder passthroughs
            // ------------------------------------------------------------------

            public NodeBuilder Tier(NodeTier tier)
            {
                _draft.Builder.Tier(tier);
                return this;
            }

            public NodeBuilder Name(string nameKey)
            {
                _draft.Builder.Name(nameKey);
                return this;
            }

            public NodeBuilder Desc(string descKey)
            {
                _draft.Builder.Desc(descKey);
                return this;
            }

            public NodeBuilder Effect(ITalentEffect effect)
            {
                _draft.Builder.Effect(effect);
                return this;
            }

            public NodeBuilder Icon(string iconKey)
            {
                _draft.Builder.Icon(iconKey);
                return this;
            }

            public NodeBuilder RequiresSkill(string skillType, float level)
            {
                // The skill requirement is added as a separate connection atom on the builder.
                _draft.Builder.ConnectsSkill(skillType, level);
                return this;
            }

            public NodeBuilder RequiresSkill(Skills.SkillType skillType, float level)
            {
                _draft.Builder.ConnectsSkill(skillType, level);
                return this;
            }
        }

        // ------------------------------------------------------------------
        // Private state
        // ------------------------------------------------------------------

        private readonly string _sectorId;
        private readonly string _wheelId;

        /// <summary>
        /// Bucket defaults, copied into each draft's builder when the draft is added.
        /// </summary>
        private int _defaultMaxRank = 1;
        private NodeTier _defaultTier = NodeTier.Keystone;

        /// <summary>
        /// Bucket-wide count of drafts added, across all rings.
        /// </summary>
        private int _insertionCounter;
        /// <summary>
        /// Drafts per ring number; each list keeps insertion order until RegisterAll sorts it.
        /// </summary>
        private readonly Dictionary<int, List<DraftTalent>> _byRing = new Dictionary<int, List<DraftTalent>>();
        /// <summary>
        /// Per-prefix counters for generated minor ids, living only as long as this bucket.
        /// </summary>
        private readonly Dictionary<string, int> _minorCounters = new Dictionary<string, int>();

        /// <summary>
        /// Mutable layout state for one talent, held between its Add call and RegisterAll.
        /// </summary>
        internal sealed class DraftTalent
        {
            public string Id;
            public string ShortId;
            public int Ring;
            public TalentBuilder Builder;
            public readonly List<string> FromRefs = new List<string>();
            public readonly HashSet<string> ResolvedNeighborIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public int InsertionIndex;
            /// <summary>
            /// Spine by default, so auto-placed drafts land on the spine.
            /// </summary>
            public SlotAnchor Anchor = SlotAnchor.Spine;
            /// <summary>
            /// Sort key only; the step itself comes from the lane sequence or the hint.
            /// </summary>
            public float Target;
            /// <summary>
            /// Null until Slot() or At() sets it; null means the draft is auto-placed.
            /// </summary>
            public int? StepsHint;
            /// <summary>
            /// The step given by RegisterAll: either the hint or the next free lane.
            /// </summary>
            public int FinalSteps;
            /// <summary>
            /// Set by At(); such drafts skip collision detection.
            /// </summary>
            public bool Free;
        }
    }
}
