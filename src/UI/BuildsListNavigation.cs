using System;

namespace UI
{
    // Gamepad cursor for the builds panel: a top row of cells, one row per build, and a
    // 2x2 block of buttons inside a build's row.
    internal sealed class BuildsListNavigation
    {
        // Top row cells, left to right.
        public const int SaveCell = 0;
        public const int PasteCell = 1;
        public const int TopCells = 2;

        // Row buttons: a 2x2 block, filled row by row.
        public const int Plan = 0;
        public const int CopyCode = 1;
        public const int Rename = 2;
        public const int Delete = 3;
        public const int ButtonCount = 4;
        public const int ButtonColumns = 2;

        public BuildsListLevel Level { get; private set; } = BuildsListLevel.List;
        /// <summary>
        /// -1 means the cursor is on the top row and no build is selected.
        /// </summary>
        public int Build { get; private set; } = -1;
        public int TopCell { get; private set; } = 0;
        public int Button { get; private set; } = 0;
        public int BuildCount { get; private set; }
        public bool OnTopRow => Build < 0;
        public bool InButtons => Level == BuildsListLevel.Buttons;

        // Open the panel: the given build, or the top row when there is none.
        public void Reset(int builds, int build)
        {
            BuildCount = Math.Max(0, builds);
            // A negative index, or an empty list, gives the top row. An index past the end is
            // clamped to the last build: 3 builds and index 7 give 2.
            Build = builds > 0 && build >= 0 ? Math.Min(build, builds - 1) : -1;
            ToList();
        }

        // Keep the cursor through a redraw - the list shrinks when a build goes.
        public void Follow(int builds, int build)
        {
            BuildCount = Math.Max(0, builds);
            // A cursor on the top row stays there whatever the list does.
            if (OnTopRow) return;
            if (build >= 0 && build < BuildCount)
            {
                Build = build;
                return;
            }
            ToList();
            // An invalid build leaves the old index clamped to the new end. For example, the
            // cursor on 2 with one of 3 builds deleted gives 1.
            if (BuildCount > 0)
                Build = Math.Min(Build, BuildCount - 1);
            else
            {
                Build = -1;
                // With no builds left, the cursor falls back to the Save cell.
                TopCell = 0;
            }
        }

        // One grid step: inside a block it moves between buttons; otherwise vertical moves
        // change row and horizontal moves pick a cell on the top row.
        public bool Step(int dx, int dy)
        {
            // Only the direction counts, so a step moves by at most one cell.
            dx = Math.Sign(dx);
            dy = Math.Sign(dy);
            if (InButtons) return StepInBlock(dx, dy);
            if (dy != 0) return StepVertically(dy);
            if (dx == 0 || !OnTopRow) return false;
            // Clamped to the top row's cells, so there is no wrap-around.
            int cell = Math.Max(0, Math.Min(TopCells - 1, TopCell + dx));
            if (cell == TopCell) return false;
            TopCell = cell;
            return true;
        }

        // The build under the mouse; returns whether the cursor moved.
        public bool SelectBuild(int build)
        {
            if (BuildCount == 0) return false;
            build = Math.Max(0, Math.Min(BuildCount - 1, build));
            // Counts as a move even on the same row when a block was open, because the block is
            // closed.
            bool moved = build != Build || InButtons;
            Build = build;
            ToList();
            return moved;
        }

        // The row under the cursor opens its block.
        public bool Enter()
        {
            if (InButtons || OnTopRow) return false;
            Level = BuildsListLevel.Buttons;
            Button = Plan;
            return true;
        }

        public bool Back()
        {
            if (!InButtons) return false;
            ToList();
            return true;
        }

        // Down from the top row to the first build; up from the first build back to the top row.
        private bool StepVertically(int dy)
        {
            if (OnTopRow)
            {
                // Nothing lies above the top row.
                if (dy < 0 || BuildCount == 0) return false;
                Build = 0;
                return true;
            }
            int next = Build + dy;
            // There is no wrap-around at the bottom. Stepping up from build 0 gives -1, which is
            // the top row.
            if (next >= BuildCount) return false;
            Build = next;
            return true;
        }

        private bool StepInBlock(int dx, int dy)
        {
            // Ceiling division: 4 buttons in 2 columns give 2 rows, and 5 would give 3.
            int rows = (ButtonCount + ButtonColumns - 1) / ButtonColumns;
            int column = Math.Max(0, Math.Min(ButtonColumns - 1, Button % ButtonColumns + dx));
            int row = Math.Max(0, Math.Min(rows - 1, Button / ButtonColumns + dy));
            int button = row * ButtonColumns + column;
            if (button == Button) return false;
            Button = button;
            return true;
        }

        private void ToList()
        {
            Level = BuildsListLevel.List;
            // Leaving a block always resets the choice to Plan.
            Button = Plan;
        }
    }
}
