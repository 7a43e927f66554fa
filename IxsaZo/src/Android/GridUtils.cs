using System;

namespace IxsaZo.Android
{
    public static class GridUtils
    {
        /// <param name="availableWidth">Available space in DP</param>
        /// <param name="minCellWidth">Minimum cell width in DP</param>
        /// <param name="maxColumns">Maximum number of columns</param>
        public static int GetColumnsCount(int availableWidth, int minCellWidth, int maxColumns)
        {
            // Integer division floors, e.g. 350 / 100 = 3 columns, capped by maxColumns, and a
            // width narrower than one cell still gets 1 column; a zero minCellWidth throws
            // DivideByZeroException.
            return Math.Max(1, Math.Min(availableWidth / minCellWidth, maxColumns));
        }
    }
}
