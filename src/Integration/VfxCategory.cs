/*
 * Three visual effect categories, hand, buff and debuff, numbered from zero.
 */
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Integration
{
    public enum VfxCategory { Hand, Buff, Debuff }
}
