/*
 * Small enums classifying a talent node's tier, connection kind and slot anchor.
 */
using Integration;
using UnityEngine;
using UnityEngine.UI;

namespace Core
{
    public enum NodeTier { Minor, Keystone, Mid }
    public enum ConnectionKind { TalentRank, SkillLevel }
    public enum SlotAnchor { SectorStart, Spine, SectorEnd }
}
