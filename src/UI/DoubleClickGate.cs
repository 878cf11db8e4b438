using UnityEngine;

namespace UI
{
    // Double-click detection on rows: the first click only arms, and a second click within
    // the time/distance window completes the pair and yields the armed row.
    internal sealed class DoubleClickGate
    {
        private readonly float _seconds;
        private readonly float _distanceSqr;
        private float _time;
        private float _x;
        private float _y;
        /// <summary>
        /// -1 means disarmed; Arm with a negative row also leaves the gate disarmed.
        /// </summary>
        private int _row = -1;

        // `distance` is given in pixels and compared squared.
        public DoubleClickGate(float seconds, float distance)
        {
            _seconds = seconds;
            _distanceSqr = distance * distance;
        }

        public bool IsArmed => _row >= 0;

        // A click on a (double-clickable) row at the given position and time.
        public void Arm(int row, float time, float x, float y)
        {
            _row = row;
            _time = time;
            _x = x;
            _y = y;
        }

        // The second click: returns the armed row if it falls within the time and distance
        // window, -1 otherwise. The gate is disarmed either way.
        public int Complete(float time, float x, float y)
        {
            int row = _row;
            _row = -1;
            // The time limit is exclusive and the distance limit inclusive. With 0.3 s, a gap of
            // exactly 0.3 s fails, while a click exactly distance away still passes.
            if (row < 0 || time - _time >= _seconds) return -1;

            float dx = x - _x;
            float dy = y - _y;
            return dx * dx + dy * dy <= _distanceSqr ? row : -1;
        }

        // A press outside a (double-clickable) row: whatever was armed before is forgotten, so the
        // next row press only arms.
        public void Clear() => _row = -1;
    }
}
