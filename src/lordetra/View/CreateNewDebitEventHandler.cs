/*
 * Declares a callback that receives a default name for a new debit card.
 */
namespace lordetra.View
{
    public delegate void CreateNewDebitCardEventHandler(string defaultName);
}
