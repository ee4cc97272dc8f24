/*
 * Screen dimensions measured in rows and columns.
 */
namespace UiPath.Terminal.Data
{
    public class ScreenSize
    {
        public int Rows { get; set; }
        public int Columns { get; set; }

        /// <summary>
        /// The default size is 24 rows by 80 columns.
        /// </summary>
        public ScreenSize()
        {
            Rows = 24;
            Columns = 80;
        }

        public ScreenSize(int rows, int columns)
        {
            Rows = rows;
            Columns = columns;
        }
    }
}
