using System;

namespace UI
{
    // A window of visible rows over a longer list.
    public static class ListWindow
    {
        // The new first visible row after wanting to scroll by 'steps'.
        public static int Scroll(int offset, int steps, int itemCount, int rowCount) =>
            Math.Max(0, Math.Min(offset + steps, itemCount - rowCount));
    }
}
