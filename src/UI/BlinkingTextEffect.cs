using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// Cycles Target's colour between ColorA and ColorB on unscaled time, so it keeps blinking
	/// while the game is paused.
	/// </summary>
	internal sealed class BlinkingTextEffect : MonoBehaviour
	{
		public Text Target;
		public Color ColorA = Color.white;
		public Color ColorB = Color.white;
		public float Speed = 5f;

		private void Update()
		{
			if (Target == null) return;
			// t swings 0 to 1 and back. At Speed 5 one cycle takes 2π/5 ≈ 1.26 seconds.
			float t = (Mathf.Sin(Time.unscaledTime * Speed) + 1f) * 0.5f;
			Target.color = Color.Lerp(ColorA, ColorB, t);
		}

		public static Color Darken(Color c, float factor)
			=> new Color(c.r * factor, c.g * factor, c.b * factor, c.a);

		/// <summary>Starts (or stops) the blink on a text in place, adding a BlinkingTextEffect component to the text's own gameObject only when asked for.</summary>
		public static void SetActive(Text target, bool active, Color colorA, Color colorB, Color restColor, float speed = 5f)
		{
			if (target == null) return;
			if (!active)
			{
				// Stopping only disables the component, and the rest colour is set because the
				// blink may have left the text mid-fade.
				BlinkingTextEffect effect = target.GetComponent<BlinkingTextEffect>();
				if (effect != null) effect.enabled = false;
				target.color = restColor;
				return;
			}
			BlinkingTextEffect effect2 = target.GetComponent<BlinkingTextEffect>();
			// The component is added once and reused by later calls.
			if (effect2 == null) effect2 = target.gameObject.AddComponent<BlinkingTextEffect>();
			effect2.Target = target;
			effect2.ColorA = colorA;
			effect2.ColorB = colorB;
			effect2.Speed = speed;
			effect2.enabled = true;
		}

		/// <summary>Shared point-of-change indicator: blinks the text in the planned-text colour while its value differs from what it was.</summary>
		public static void SetPlanned(Text target, bool changed) => SetPlanned(target, changed, Color.white);

		/// <summary>Variant for text whose own rest colour is not white.</summary>
		public static void SetPlanned(Text target, bool changed, Color rest)
		{
			Color c = TalentUiTheme.Default.PlannedTextColor;
			// Blinks between the planned colour at 55% brightness and full, with alpha unchanged.
			SetActive(target, changed, Darken(c, 0.55f), c, rest);
		}
	}
}
