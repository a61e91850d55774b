/*
 * Declares a single log sink that receives one string per call.
 */
namespace lordetra.Log
{
    public interface ILogOutput
    {
        void log(string p);
    }
}
