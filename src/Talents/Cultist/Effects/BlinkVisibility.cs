/*
 * Gone writes an expiry time onto the player's ZDO and Back clears it, so every client sees the
 * mark. On clients other than a dedicated server, the UpdateVisuals postfix compares the mark with
 * now, switches off enabled renderers and lights under the visual and records them per
 * VisEquipment. Once the mark has expired or been cleared, it switches back on only what it
 * recorded. MaxGone bounds the hiding even if Back never runs.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects;

// hides a blinking player's visuals on every client until the player is back or a cap runs out
internal static class BlinkVisibility
{
	private const float MaxGone = 1.5f;
	private static readonly int GoneUntilKey = "tt_cultist_blink_gone_until".GetStableHashCode();
	/// <summary>
	/// A weak table, so records do not keep a VisEquipment alive.
	/// </summary>
	private static readonly ConditionalWeakTable<VisEquipment, Parts> Hidden = new();
	/// <summary>
	/// Shared scratch lists, cleared after each use.
	/// </summary>
	private static readonly List<Renderer> Renderers = new();
	private static readonly List<Light> Lights = new();

	private sealed class Parts
	{
		public readonly List<Renderer> Renderers = new();
		public readonly List<Light> Lights = new();
	}

	internal static void Gone(Player player) =>
		player.m_nview.GetZDO()?.Set(GoneUntilKey, ElementalHits.NowMs() + ElementalHits.Ms(MaxGone));

	internal static void Back(Player player)
	{
		ZDO zdo = player.m_nview.GetZDO();
		if (zdo != null)
			Core.ZdoValues.ClearLong(zdo, GoneUntilKey);
	}

	// turns a hidden player's renderers and lights off, and back on once the mark is gone
	[HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.UpdateVisuals))]
	private static class VisualsPatch
	{
		private static void Postfix(VisEquipment __instance)
		{
			if (!__instance.m_isPlayer || __instance.m_visual == null)
				return;
			if (ZNet.instance == null || ZNet.instance.IsDedicated())
				return;
			Hidden.TryGetValue(__instance, out Parts record);
			ZDO zdo = __instance.m_nview != null ? __instance.m_nview.GetZDO() : null;
			if (zdo != null && zdo.GetLong(GoneUntilKey) > ElementalHits.NowMs())
			{
				record ??= Hidden.GetValue(__instance, _ => new Parts());
				__instance.m_visual.GetComponentsInChildren(Renderers);
				// Only enabled parts are switched off and recorded, so parts already off stay off
				// afterwards and later frames do not record them twice.
				foreach (Renderer one in Renderers)
					if (one.enabled)
					{
						one.enabled = false;
						record.Renderers.Add(one);
					}
				Renderers.Clear();
				__instance.m_visual.GetComponentsInChildren(Lights);
				foreach (Light one in Lights)
					if (one.enabled)
					{
						one.enabled = false;
						record.Lights.Add(one);
					}
				Lights.Clear();
			}
			else if (record != null && (record.Renderers.Count > 0 || record.Lights.Count > 0))
			{
				// Parts destroyed meanwhile are skipped.
				foreach (Renderer one in record.Renderers)
					if (one != null)
						one.enabled = true;
				foreach (Light one in record.Lights)
					if (one != null)
						one.enabled = true;
				record.Renderers.Clear();
				record.Lights.Clear();
			}
		}
	}
}
