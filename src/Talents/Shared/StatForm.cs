namespace Talents.Shared
{
    /// <summary>
    /// How a stat row's value reads (see <see cref="StatFormat.Number"/>): Flat and Bonus always carry
    /// a sign, Share (a portion of something) and Parameter (a plain value) only when negative.
    /// </summary>
    public enum StatForm { Flat, Bonus, Share, Parameter }

    /// <summary>The stats panel's group of a stat; None keeps it off the panel.</summary>
    public enum StatGroup { None, Offense, Defense, Stamina, Eitr, Utility }
}
