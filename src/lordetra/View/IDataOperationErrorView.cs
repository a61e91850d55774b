/*
 * Declares an error view that asks whether to retry, prints a log, hides itself and has begin and
 * end process calls.
 */
namespace lordetra.View
{
    public interface IDataOperationErrorView : IBaseView
    {
        bool queryRetry(string header, string details);
        void printLog(string header, string log);
        void HideWindow();
        void endProc();
        void beginProc();
    }
}
