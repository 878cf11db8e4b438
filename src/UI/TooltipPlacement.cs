using System;

namespace UI
{
    // Where to put a tooltip box beside a node without covering it: preferably clockwise of the
    // direction toward the window's center, else counter-clockwise when that overflows less; when
    // both overflow, the box is shifted back inside the bounds.
    //
    // Pure geometry on plain numbers (the caller's measured values), no UI scene needed.
    public static class TooltipPlacement
    {
        // A fixed placement: which side, then the shift applied there — Choose's result, reusable
        // for every refresh of the same spawn without re-measuring.
        public readonly struct Spot
        {
            public readonly bool Clockwise;
            public readonly float PushX;
            public readonly float PushY;

            public Spot(bool clockwise, float pushX, float pushY)
            {
                Clockwise = clockwise;
                PushX = pushX;
                PushY = pushY;
            }
        }

        // Top-left of the box.
        public static (float X, float Y) Place(float nodeX, float nodeY, float nodeHalf, float outX, float outY,
            float width, float height, float gap, float minX, float minY, float maxX, float maxY)
        {
            return At(Choose(nodeX, nodeY, nodeHalf, outX, outY, width, height, gap, minX, minY, maxX, maxY),
                nodeX, nodeY, nodeHalf, outX, outY, width, height, gap);
        }

        public static Spot Choose(float nodeX, float nodeY, float nodeHalf, float outX, float outY,
            float width, float height, float gap, float minX, float minY, float maxX, float maxY)
        {
            (float x, float y) clock = Beside(true, nodeX, nodeY, nodeHalf, outX, outY, width, height, gap);
            float clockOverflow = Overflow(clock, width, height, minX, minY, maxX, maxY);
            // If the clockwise side fits, no push is needed and the counter-clockwise side is
            // never measured.
            if (clockOverflow <= 0f)
            {
                return new Spot(true, 0f, 0f);
            }

            (float x, float y) counter = Beside(false, nodeX, nodeY, nodeHalf, outX, outY, width, height, gap);
            // The counter side is chosen only when it overflows strictly less, so a tie keeps the
            // clockwise side.
            bool counterFits = Overflow(counter, width, height, minX, minY, maxX, maxY) < clockOverflow;
            (float x, float y) pos = counterFits ? counter : clock;

            // Y is the box's top edge with y growing upward, so the box spans Y − height to Y. If
            // the box is larger than the bounds, Clamp returns min, which pins it to the left edge
            // and the bottom edge.
            float x = Clamp(pos.x, minX, maxX - width);
            float y = Clamp(pos.y, minY + height, maxY);
            // The push is stored rather than the position, so At can reapply it after the node
            // moves.
            return new Spot(!counterFits, x - pos.x, y - pos.y);
        }

        // The spot's actual top-left for the given geometry — every refresh re-measures the node
        // and re-applies the same spawn decision to it.
        public static (float X, float Y) At(Spot spot, float nodeX, float nodeY, float nodeHalf,
            float outX, float outY, float width, float height, float gap)
        {
            (float x, float y) pos = Beside(spot.Clockwise, nodeX, nodeY, nodeHalf, outX, outY, width, height, gap);
            return (pos.x + spot.PushX, pos.y + spot.PushY);
        }

        // Unit direction from the node toward the window's center, (0, 1) when the vector is zero.
        public static (float X, float Y) Direction(float outX, float outY)
        {
            float len = (float)Math.Sqrt(outX * outX + outY * outY);
            // A zero vector falls back to straight up, so a node at the window's center still gets
            // a side.
            return len > 0.0001f ? (outX / len, outY / len) : (0f, 1f);
        }

        // The tooltip's top-left just beside the node along a quarter turn of the outward direction
        // (clockwise: up→right→down→left; counter-clockwise the other way around), the gap measured
        // from the node's edge to the nearer side of the box.
        private static (float X, float Y) Beside(bool clockwise, float nx, float ny, float half, float outX, float outY,
            float w, float h, float gap)
        {
            (float x, float y) dir = Direction(outX, outY);
            float dx = dir.x;
            float dy = dir.y;
            // A quarter turn in y-up coordinates: clockwise maps (dx, dy) to (dy, −dx). For
            // example, up (0, 1) becomes right (1, 0).
            float sdx = clockwise ? dy : -dy;
            float sdy = clockwise ? -dx : dx;

            // This is the distance from the box center to its border along the side direction.
            // Example: with direction (1, 0) and w = 200, ex is 100 and ey is MaxValue, so the box
            // center lies half + gap + 100 out. Its near edge is then exactly gap beyond the
            // node's edge.
            float ex = Math.Abs(sdx) > 0.0001f ? w * 0.5f / Math.Abs(sdx) : float.MaxValue;
            float ey = Math.Abs(sdy) > 0.0001f ? h * 0.5f / Math.Abs(sdy) : float.MaxValue;
            float along = half + gap + Math.Min(ex, ey);

            // Converts the box center to its top-left, which is left by w/2 and up by h/2.
            return (nx + sdx * along - w * 0.5f, ny + sdy * along + h * 0.5f);
        }

        private static float Overflow((float X, float Y) p, float w, float h, float minX, float minY, float maxX, float maxY)
        {
            // Adds up how far each side sticks out past the bounds. A result of 0 means the box
            // fits.
            return Math.Max(0f, minX - p.X) + Math.Max(0f, p.X + w - maxX)
                + Math.Max(0f, minY - (p.Y - h)) + Math.Max(0f, p.Y - maxY);
        }

        private static float Clamp(float v, float min, float max)
        {
            if (max < min)
            {
                return min;
            }

            return v < min ? min : v > max ? max : v;
        }
    }
}
