/*
 * Declares one method that takes two text lines and an optional flag defaulting to false.
 */
namespace dortarel.Utils
{
    interface ICustomerDisplay
    {
        void sendMessage(string text, string text2, bool odemeAliniyor = false);
    }
}
