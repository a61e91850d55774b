/*
 * Declares a selection view that reports the selected DataRow and delete requests and can be set
 * to a given row.
 */
using System.Data;

namespace lordetra.View
{
    public interface IProductSelectionView : IBaseView
    {
        event SelectionChangedEventHandler SelectionChanged;
        event System.EventHandler DeleteRequest;

        void setSelected(DataRow row);
    }
    public delegate void SelectionChangedEventHandler(DataRow selectedRow);
}
