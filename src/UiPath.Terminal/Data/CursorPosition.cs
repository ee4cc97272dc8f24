/*
 * A row and column pair for the terminal cursor.
 */
namespace UiPath.Terminal.Data
{
    public class CursorPosition
    {
        public int Row { get; set; }
        public int Column { get; set; }

        /// <summary>
        /// Starts at row 1, column 1 rather than at 0, 0.
        /// </summary>
        public CursorPosition()
        {
            Row = 1;
            Column = 1;
        }

        public CursorPosition(int row, int column)
        {
            Row = row;
            Column = column;
        }
    }
}
