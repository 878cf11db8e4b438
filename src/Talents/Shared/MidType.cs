using Core;

namespace Talents.Shared;

// A stat node type: the stat it raises, its texts and icon, and the effect that adds
// AmountPerNode per rank, flat or as a percentage.
public readonly struct MidType
{
    public readonly string StatId;
    public readonly string DescKey;
    public readonly string IconKey;
    public readonly string Sector;
    public readonly string CacheKey;
    public readonly float AmountPerNode;
    public readonly ITalentEffect Effect;

    /// <summary>
    /// Looked up from StatCatalog on every access.
    /// </summary>
    public string NameKey => StatCatalog.Stat(StatId).NameKey;

    public MidType(string statId, string descKey, string iconKey, string sector, string cacheKey, float amountPerNode, bool flat = false)
    {
        StatId = statId;
        DescKey = descKey;
        IconKey = iconKey;
        Sector = sector;
        CacheKey = cacheKey;
        AmountPerNode = amountPerNode;

        // Flat stats add AmountPerNode per rank as it is; otherwise it is a percentage. Both start
        // from 0.
        if (flat)
            Effect = new FlatStatEffect(cacheKey, amountPerNode, 0f);
        else
            Effect = new PercentStatEffect(cacheKey, amountPerNode, 0f);
    }
}
