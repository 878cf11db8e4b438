/*
 * Turns a direction and distance into ground-following points that BlinkEffect fills in at vanish
 * and walks with PointAlong during transit. way[0] is always the start position and is never
 * trimmed, so the list is never empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Talents.Cultist.Effects;

// the way the blink travels: capsule casts forward in steps, following the ground up and
// down, then cut back to the last point where the capsule fits
internal static class BlinkPath
{
	private const float ProbeStep = 1f;
	private const float StepHeight = 0.7f;
	private const float MaxDrop = 3f;
	private const float Skin = 0.05f;

	public static void Find(Player player, Vector3 direction, float distance, List<Vector3> way)
	{
		Vector3 origin = player.transform.position;
		way.Clear();
		way.Add(origin);
		CapsuleCollider collider = player.GetCollider();
		// Without a collider the way is only the start, so the blink stays in place.
		if (collider == null)
			return;
		float radius = collider.radius * 0.95f;
		// Height is at least two radii plus StepHeight, so the cast's low end never rises above
		// its high end.
		float height = Mathf.Max(collider.height, 2f * collider.radius + StepHeight);
		// Offset from the transform to the capsule's bottom.
		Vector3 lower = Vector3.up * (collider.center.y - collider.height * 0.5f);
		int mask = Character.s_groundRayMask;
		Vector3 at = origin;
		float reach = distance;
		while (reach > 0.01f)
		{
			float step = Mathf.Min(ProbeStep, reach);
			// The cast starts StepHeight above the feet, so rises lower than that are climbed, not
			// treated as walls.
			Vector3 low = at + lower + Vector3.up * (StepHeight + radius);
			Vector3 high = at + lower + Vector3.up * (height - radius);
			if (Physics.CapsuleCast(low, high, radius, direction, out RaycastHit wall, step, mask, QueryTriggerInteraction.Ignore))
			{
				// A wall stops the way Skin short of the hit and ends the loop.
				step = Mathf.Max(0f, wall.distance - Skin);
				reach = 0f;
			}
			else
				reach -= step;
			if (step <= 0f)
				break;
			at += direction * step;
			Vector3 above = at + lower + Vector3.up * (StepHeight + radius);
			if (Physics.SphereCast(above, radius, Vector3.down, out RaycastHit floor, MaxDrop + StepHeight, mask, QueryTriggerInteraction.Ignore))
				at.y += StepHeight - floor.distance;
			way.Add(at);
		}
		// back from the far end to the last point the capsule fits at, characters included
		int solid = mask | Character.s_characterLayerMask;
		int last = way.Count - 1;
		while (last > 0 && !Fits(way[last] + lower, radius, height, solid))
			last--;
		way.RemoveRange(last + 1, way.Count - last - 1);
	}

	public static Vector3 PointAlong(List<Vector3> way, float fraction)
	{
		float total = 0f;
		for (int i = 1; i < way.Count; i++)
			total += Vector3.Distance(way[i - 1], way[i]);
		// Example: two legs of 1, fraction 0.75 gives 1.5, halfway along the second leg.
		float remaining = Mathf.Clamp01(fraction) * total;
		for (int i = 1; i < way.Count; i++)
		{
			float leg = Vector3.Distance(way[i - 1], way[i]);
			if (remaining <= leg && leg > 0f)
				return Vector3.Lerp(way[i - 1], way[i], remaining / leg);
			remaining -= leg;
		}
		// Reached by a one-point way and by rounding at the far end.
		return way[way.Count - 1];
	}

	/// <summary>
	/// The capsule starts Skin above the feet, so the floor under them is not counted as
	/// overlapping.
	/// </summary>
	private static bool Fits(Vector3 lowerEnd, float radius, float height, int layers) =>
		!Physics.CheckCapsule(lowerEnd + Vector3.up * (radius + Skin), lowerEnd + Vector3.up * (height - radius), radius, layers, QueryTriggerInteraction.Ignore);
}
