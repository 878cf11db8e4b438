using UnityEngine;

namespace UI
{
    // Farbpalette des Talentbaums.
    internal sealed class TalentUiTheme
    {
        // FallbackValheimYellow greift wenn GuiManager nicht erreichbar ist; Orange färbt das Häkchen.
        public Color FallbackValheimYellow = new Color(1f, 0.92f, 0.20f, 1f);
        /// <summary>
        /// Also used as the checkmark colour for planned and unlocked minor nodes.
        /// </summary>
        public Color FallbackValheimOrange = new Color(1f, 0.65f, 0f, 1f);
        // Keystone-Nodes (Kreise):
        public Color NodeLockedBackground = new Color(0.08f, 0.08f, 0.10f, 0.97f);
        public Color NodeLockedIcon = new Color(0.35f, 0.35f, 0.38f, 1f);       // dimmed

        public Color NodeAvailableBackground = new Color(0.10f, 0.10f, 0.13f, 0.97f);
        public Color NodeAvailableIcon = new Color(0.75f, 0.75f, 0.80f, 1f);    // hell

        public Color NodeUnlockedBackground = new Color(0.14f, 0.12f, 0.10f, 0.97f);
        public Color NodeUnlockedIcon = new Color(1f, 1f, 1f, 1f); // Reines Weiss fuer Spieler-Icons

        public Color NodePlannedBackground = new Color(0.10f, 0.16f, 0.22f, 0.97f);    // kühles Blau
        public Color NodePlannedIcon = new Color(0.55f, 0.75f, 0.95f, 1f);
        public Color NodePlannedBorder = new Color(0.35f, 0.65f, 1f, 1f);

        // Äußerer Rand der Keystone-Nodes und Abdunklung des Accent-Rings.
        public Color NodeOuterRimColor = new Color(0.18f, 0.15f, 0.12f, 1f);
        /// <summary>
        /// Fraction of the Lerp from the sector accent toward black, 0 keeping the accent and 1
        /// giving black.
        /// </summary>
        public float NodeAccentRingDarken = 0.35f;     // 35 % Richtung Schwarz

        // Minor-Nodes (quadratische Boxen):
        public Color MinorAvailableBackground = new Color(0.8f, 0.8f, 0.8f, 1f);    // hellgrau
        public Color MinorLockedBackground = new Color(0.28f, 0.28f, 0.28f, 1f);    // dunkelgrau
        public Color MinorPlannedBackground = new Color(0.35f, 0.62f, 0.85f, 1f);

        // Baum-Background
        public Color TreeBackground = new Color(0f, 0f, 0f, 0.5f);

        // Viewport-Mask-Tint.
        public Color ViewportMaskTint = new Color(1f, 1f, 1f, 0.1f);

        // Suchfeld + Dropdown:
        public Color SearchBoxBackground = new Color(0f, 0f, 0f, 0.92f);
        public Color SearchPlaceholderColor = new Color(1f, 1f, 1f, 0.35f);
        public Color SearchDropdownBackground = new Color(0f, 0f, 0f, 0.92f);
        public Color SuggestionNormal = new Color(1f, 1f, 1f, 0.06f);
        public Color SuggestionSelected = new Color(1f, 1f, 1f, 0.18f);

        // Tooltip:
        public Color HoverTooltipBackground = new Color(0f, 0f, 0f, 0.92f);
        // Pfad-Style: schwarzer Rand, Inner-Farbe je Status.
        public Color PathBorder = new Color(0f, 0f, 0f, 1f);
        public Color PathInnerLocked = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Color PathInnerHint = new Color(0.85f, 0.85f, 0.85f, 1f);     // hellgrau
        public Color PathInnerPlanned = new Color(0.35f, 0.65f, 1f, 1f);     // light blue for plan impact

        // Sektor-Namen: dunkler Outline für Lesbarkeit auf jedem Hintergrund.
        public Color SectorLabelOutlineColor = new Color(0f, 0f, 0f, 0.7f);
        public float SectorLabelTextAlpha = 0.9f;
        public string StarsEmptyHex   = "#6F6F6F";
        public string StarsPlannedHex = "#8FC5F0";             // Positiv-Hell-Blau

        /// <summary>
        /// Same colour as StarsPlannedHex, so planned text and planned stars match; change both
        /// together.
        /// </summary>
        public Color PlannedTextColor = new Color(0.561f, 0.773f, 0.941f, 1f); // #8fc5f0 = hellblau

        // Node faces: brightness of the shield face per state (1 = full).
        public float NodeLockedShade = 0.45f;
        public float NodeFaceShade = 0.75f;
        public float NodeMinorAvailableShade = 0.9f;
        public Color NodePlannedTint => NodePlannedBorder;
        public Color NodeHighlightColor = new Color(1f, 1f, 1f, 1f);
        public Color SearchMarkColor => FallbackValheimYellow;
        public Color KeystoneHaloColor = new Color(1f, 0.65f, 0f, 0.35f);
        public Color LearnedHaloColor = new Color(1f, 0.92f, 0.20f, 0.2f);

        // Edges: the core line and its side band, per look.
        public Color EdgeLocked => PathInnerLocked;
        public Color EdgeLockedSide = new Color(0.5f, 0.5f, 0.5f, 0.15f);
        public Color EdgeAvailable => PathInnerHint;
        public Color EdgeAvailableSide = new Color(0.85f, 0.85f, 0.85f, 0.3f);
        public Color EdgePlanned => PathInnerPlanned;
        public Color EdgePlannedSide = new Color(0.35f, 0.65f, 1f, 0.35f);
        public Color EdgeLearned => FallbackValheimOrange;
        public Color EdgeLearnedSide = new Color(1f, 0.65f, 0f, 0.35f);
        public Color RouteColor => FallbackValheimYellow;
        public Color EdgeRouteSide = new Color(1f, 0.92f, 0.20f, 0.35f);
        public Color EdgeLostSide = new Color(0.9f, 0.3f, 0.25f, 0.35f);
        /// <summary>
        /// While searching or previewing, learned and planned edges keep this much of their colour
        /// at EdgeFadedStateAlpha; every other edge goes grey at EdgeFadedAlpha.
        /// </summary>
        public float EdgeFadedStateSaturation = 0.35f;
        public float EdgeFadedStateAlpha = 0.5f;
        public float EdgeFadedAlpha = 0.25f;

        // Builds: what a preview would learn, and what it would lose (also the refusal colour).
        public Color BuildPreviewColor => PlannedTextColor;
        public Color BuildLostColor = new Color(0.9f, 0.3f, 0.25f, 1f);
        public Color BuildRefundColor => BuildLostColor;

        // Apply wave.
        public Color ApplyWaveLightColor => FallbackValheimYellow;
        public Color LearnSparkColor => FallbackValheimYellow;
        public Color LearnWaveColor = new Color(1f, 0.65f, 0f, 0.6f);

        // Panels.
        public Color PanelSeparatorColor = new Color(1f, 0.65f, 0f, 0.5f);
        public Color StatsZeroTextColor = new Color(0.435f, 0.435f, 0.435f, 1f);   // = StarsEmptyHex

        // Sector names take their sector's accent at SectorLabelTextAlpha.
        public Color SectorLabelColor(Color accent) => new Color(accent.r, accent.g, accent.b, SectorLabelTextAlpha);
        public Color SectorLabelBraid = new Color(1f, 1f, 1f, 0.9f);
        public Color SectorLabelBraidShade => SectorLabelOutlineColor;

        /// <summary>
        /// Single shared instance; changing its fields at runtime affects every caller that reads
        /// Default.
        /// </summary>
        public static TalentUiTheme Default { get; } = new TalentUiTheme();
    }
}
