using UnityEngine;
using UnityEngine.UI;

namespace UI;

// A pulsing-color highlight between a caller-chosen (ColorA, ColorB) pair, so independent
// users (a node's state, or a search suggestion row matching the typed text) can each animate
// a different color range.
internal sealed class BlinkingTextEffect : MonoBehaviour
{
    public Text Target;
    public Color ColorA = Color.white;
    public Color ColorB = Color.white;
    public float Speed = 5f;

    private void Update()
    {
        if (Target == null) return;
        // Sine is shifted from [-1, 1] to [0, 1] for use as the lerp factor; unscaled time keeps
        // the pulse running while the game is paused.
        float pulse = (Mathf.Sin(Time.unscaledTime * Speed) + 1f) * 0.5f;
        Target.color = Color.Lerp(ColorA, ColorB, pulse);
    }

    /// <summary>
    /// Alpha is left as is so darkening never changes transparency.
    /// </summary>
    public static Color Darken(Color c, float factor)
        => new Color(c.r * factor, c.g * factor, c.b * factor, c.a);

    // Starts blinking between (colorA, colorB), or stops the blink and restores restColor.
    // Reuses an existing BlinkingTextEffect on the same Text (updating its range) rather than
    // stacking a second component when called repeatedly.
    public static void SetActive(
        Text target, bool active,
        Color colorA, Color colorB, Color restColor,
        float speed = 5f)
    {
        if (target == null) return;
        if (!active)
        {
            var existing = target.GetComponent<BlinkingTextEffect>();
            // The component is disabled rather than destroyed, so the next activation reuses it
            // instead of adding another.
            if (existing != null) existing.enabled = false;
            // The rest colour is set after disabling, so no further Update overwrites it.
            target.color = restColor;
            return;
        }
        var effect = target.GetComponent<BlinkingTextEffect>();
        if (effect == null) effect = target.gameObject.AddComponent<BlinkingTextEffect>();
        effect.Target = target;
        effect.ColorA = colorA;
        effect.ColorB = colorB;
        effect.Speed = speed;
        effect.enabled = true;
    }

    // Planned-build highlight: blinks between a darkened and the full planned-text color of
    // the theme, resting on white.
    public static void SetPlanned(Text target, bool changed)
    {
        Color lead = TalentUiTheme.Default.PlannedTextColor;
        SetActive(target, changed, Darken(lead, 0.55f), lead, Color.white);
    }
}
