/*
 * Declares a print design view that takes a design id, a line count and a flag that suppresses the
 * cut command.
 */
namespace lordetra.View
{
    public interface IPrintView : IBaseView
    {
        void setDesignId( string m_designId);
        void Design();

        void setFormLineCount(int p);

        void setSuppressCutCommand(bool p);
    }
}
