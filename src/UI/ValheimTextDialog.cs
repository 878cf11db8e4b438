using UnityEngine;

namespace UI
{
    /// <summary>
    /// The game's own text-entry dialog. Its canvas is raised while it is open so it shows above the tree, and dropped
    /// back when it closes.
    /// </summary>
    internal static class ValheimTextDialog
    {
        /// <summary>
        /// Sort order given to the lifted canvas; a canvas already at or above it is left as is.
        /// </summary>
        private const int AboveDialog = 1690;

        /// <summary>
        /// Starting well back keeps OpenLately false until the dialog has really been seen.
        /// </summary>
        private static int _seenOpenFrame = -10;

        private static Canvas _lifted;
        private static int _liftedFrom;

        public static GameObject Panel => TextInput.instance != null ? TextInput.instance.m_panel : null;

        public static bool IsOpen
        {
            get
            {
                var input = TextInput.instance;
                // Either the game's visible flag or an active panel counts as open.
                return input != null && (input.m_visibleFrame || (input.m_panel != null && input.m_panel.activeSelf));
            }
        }

        /// <summary>
        /// Open now, or seen open this frame or the one before.
        /// </summary>
        public static bool OpenLately => IsOpen || Time.frameCount - _seenOpenFrame <= 1;

        /// <summary>
        /// Ask the game for some text, over a raised dialog.
        /// </summary>
        /// <returns>
        /// False when there is no dialog to ask or no receiver.
        /// </returns>
        public static bool Request(TextReceiver receiver, string topic, int characterLimit)
        {
            var input = TextInput.instance;
            if (input == null || input.m_panel == null || receiver == null) return false;

            input.RequestText(receiver, topic, characterLimit);
            Lift(input.m_panel);
            return true;
        }

        /// <summary>
        /// Close the dialog for <paramref name="receiver"/>, clearing its queued receiver first.
        /// </summary>
        public static void Cancel(TextReceiver receiver)
        {
            var input = TextInput.instance;
            // Only the dialog queued for this receiver is closed; one asked for by anything else
            // is left open.
            if (input == null || receiver == null || input.m_queuedSign != receiver) return;

            input.m_queuedSign = null;
            input.Hide();
            Restore();
        }

        /// <summary>
        /// Drop the raised canvas back when the dialog goes, whoever closed it.
        /// </summary>
        public static void Tick()
        {
            // _seenOpenFrame only moves here, so OpenLately needs Tick called every frame.
            if (IsOpen) _seenOpenFrame = Time.frameCount;

            // A lift is only undone here or in Cancel, so Tick must keep running while a canvas is
            // raised.
            if (_lifted == null) return;

            var panel = Panel;
            if (panel == null || !panel.activeSelf) Restore();
        }

        /// <summary>
        /// Raise the nearest canvas that sets its own sort order, or the root canvas.
        /// </summary>
        private static void Lift(GameObject panel)
        {
            // One canvas is lifted at a time, and a second request keeps the first saved order.
            if (_lifted != null) return;

            Canvas target = null;
            // The search starts at the panel's own object and walks up, so the nearest canvas that
            // sorts itself, or the root, wins.
            foreach (var canvas in panel.GetComponentsInParent<Canvas>(true))
            {
                if (!canvas.overrideSorting && !canvas.isRootCanvas) continue;
                target = canvas;
                break;
            }
            // Nothing is lifted when no canvas qualifies or it already sorts at or above the
            // dialog.
            if (target == null || target.sortingOrder >= AboveDialog) return;

            _lifted = target;
            _liftedFrom = target.sortingOrder;
            target.sortingOrder = AboveDialog;
        }

        private static void Restore()
        {
            if (_lifted != null) _lifted.sortingOrder = _liftedFrom;
            _lifted = null;
        }
    }
}
