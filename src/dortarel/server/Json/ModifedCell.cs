/*
 * Records one changed cell of a JsonTable: zero-based column and row indexes into its Data, and
 * the new value as a string.
 */
namespace dortarel.server.Json
{
    public class ModifedCell
    {
        int _column = 0;
        string _newValue = null;
        int _row = 0;

        public ModifedCell(int column, int row, string newValue)
        {
                _column = column;
                _row = row;
                _newValue = newValue;
        }
        /// <summary>
        /// The parameterless constructor lets Newtonsoft create instances and fill them through the
        /// property setters.
        /// </summary>
        public ModifedCell()
        {

        }


        public int Column
        {
            get { return _column; }
            set { _column = value; }
        }
        public string NewValue
        {
            get { return _newValue; }
            set { _newValue = value; }
        }
        public int Row
        {
            get { return _row; }
            set { _row = value; }
        }
    }
}
