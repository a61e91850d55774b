/*
 * Declares a callback that receives one StockLevelInfo value.
 */
using lordetra.Model.StockLevel;

namespace lordetra.View
{
    public delegate void SetStockLevelsEventHandler(StockLevelInfo info);
}
