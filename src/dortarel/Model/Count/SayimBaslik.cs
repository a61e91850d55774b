using System;

namespace dortarel.Model.Count
{
    /// <summary>
    /// Header of a stock count (table SayimBaslik) for one company, period, store, branch and till.
    /// </summary>
    public class SayimBaslik
    {
        public int Id { get; set; }
        public DateTime SayimTarihi { get; set; }
        public bool SayimSonlandi { get; set; }
        public int SayimGonderildi { get; set; }
        public int GirisBelgeNo { get; set; }
        public int CikisBelgeNo { get; set; }
        public int FirmaId { get; set; }
        public int DonemId { get; set; }
        public int DepoId { get; set; }
        public int SubeId { get; set; }
        public int KasaId { get; set; }
    }
}
