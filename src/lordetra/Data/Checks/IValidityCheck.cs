namespace lordetra.Data.Checks
{
    /// <summary>
    /// Checked before a bill is closed; getMessage explains why IsValid returned false.
    /// </summary>
    public interface IValidityCheck
    {
        bool IsValid();
        string getMessage();

        /// <summary>
        /// Belirlenmiş koşul sağlanmıyorsa bu metod kullanılarak uyarıda bulunulup 
        /// Adisyonun kapanmasına devam edilebilir. 
        /// </summary>
        /// <returns></returns>
        string getWarning();
    }
}
