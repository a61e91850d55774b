/*
 * Lists forty permissions. Their values are implicit and count up by one from 0 in declaration
 * order, as the trailing comments record. Because each number comes from position, inserting,
 * removing or reordering a member changes the value of every member after it and makes the
 * comments wrong. New permissions therefore belong at the end.
 */
namespace lordetra.Model
{
    public enum Permissions
    {
        DirekOdemeAlma, // 0
        OdemeAlma, // 1
        Ayarlar, // 2
        IkramYapma, // 3 
        IptalEtme, // 4 
        IskontoYapma, // 5
        PaketServisi, // 6     
        AcikHesapIslemi, // 7
        MasaDegistirmeIslemi, // 8
        Uretim, // 9
        MasaKilidiAcma, // 10
        RaporAlma, // 11
        MusteriKartiTanimlama, // 12 
        ErkenOdemeyiTemizleme, // 13
        KasaIslemiGiderKaydi, // 14
        StokSeviyelendirme, // 15
        KurGirme, // 16
        PaketServisiDuzenlemeYapma, // 17
        PaketServisiInceleme, // 18
        AltPusula, // 19
        HesapPusulasiYazdirma, // 20
        BaskaGarsonunMasasinaSiparis, // 21
        DoluMasayaMasaTasima, // 22
        PaketciAtama, // 23
        UrunIadesi, // 24
        PaketServisiOdemeAlma, // 25
        NakitOdeme, // 26
        KrediKartiOdeme, // 27
        TicketOdeme, // 28
        OnlineOdeme, // 29
        ParcaliOdeme, // 30
        ListedenCariSecebilme, // 31
        TutarGirme, // 32
        Android_CariKartAcma, // 33
        SayımYapma, // 34
        SayımListele, // 35
        TekMakinadaKullanılabilsin, // 36
        ZayiYapma, // 37
        OturumSonlandirma, // 38
        PasifCarileriGorme //39
    };
}
