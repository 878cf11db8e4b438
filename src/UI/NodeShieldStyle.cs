/*
 * Copies the shield's shading values out of a theme and a layout into read-only fields, which the
 * shield and bezel graphics read while building their meshes, so they cannot change after
 * construction.
 */
using UnityEngine;

namespace UI;

internal sealed class NodeShieldStyle
{
    public readonly float LockedShade;
    public readonly float FaceShade;
    public readonly float MinorAvailableShade;
    public readonly Color PlannedTint;
    public readonly float MinorBossShare;
	public readonly float BezelInner;

	public NodeShieldStyle(TalentUiTheme theme, TalentUiLayout layout)
	{
		LockedShade = theme.NodeLockedShade;
		FaceShade = theme.NodeFaceShade;
		MinorAvailableShade = theme.NodeMinorAvailableShade;
		PlannedTint = theme.NodePlannedTint;
		MinorBossShare = layout.MinorBossShare;
		BezelInner = layout.NodeBezelInner;
	}
}
