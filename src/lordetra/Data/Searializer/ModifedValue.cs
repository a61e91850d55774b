/*
 * Records one changed cell of a modified row: its row and column index in the table template and
 * the current value to write back on rebuild.
 */
namespace lordetra.Data.Searializer
{
    public class ModifedValue
    {
        public int Row
        {
            get { return _row; }
            set { _row = value; }
        }
        public int Column
        {
            get { return _column; }
            set { _column = value; }
        }
        public object NewValue
        {
            get { return _newValue; }
            set { _newValue = value; }
        }
        private int _row = 0;
        private int _column = 0;
        private object _newValue = null;
    }
}
