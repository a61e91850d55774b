/*
 * Declares a call that logs a ServerMonitorEvent, plus setters for the progress maximum and
 * position.
 */
namespace dortarel.server
{
    public interface IServerMonitor
    {
        void printLog(ServerMonitorEvent e);

        void setMaxProgress(int p);
        void setProgress(int p);
    }
}
