/*
 * Four armor tiers numbered 0 to 3, from Unarmored up to Heavy.
 */
using Jotunn.Managers;
using Integration;
using UnityEngine;
using UnityEngine.UI;

namespace Balance
{
    internal enum ArmorTier
    {
        Unarmored = 0,
        Light = 1,
        Medium = 2,
        Heavy = 3
    }
}
