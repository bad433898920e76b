/*
 * Public report row made only of auto-properties, grouped in repeating blocks of four or five
 * related text fields, then references, dates, load counts and flags. Only Waga is numeric; every
 * other member, dates and counts included, is a string. Callers must therefore do any parsing or
 * formatting themselves, and nothing here checks the text.
 */
using System;

namespace DistributionPlanningAssistant.Reports
{
    public class FreshReport
    {
        public String SearchNameZleceniodawcy { get; set; }
        public String NazwaNadawcy { get; set; }
        public String AdresNadawcy { get; set; }
        public String KodPocztowyNadawcy { get; set; }
        public String MiejscowoscNadawcy { get; set; }
        public String IDFresh { get; set; } 
        public String NazwaMiejscaZaladunku { get; set; }
        public String AdresZaladunku { get; set; }
        public String KodPocztowyZaladunku { get; set; }
        public String MiejscowoscZaladunku { get; set; }
        public String IDOdbiorcy { get; set; }
        public String NazwaOdbiorcy { get; set; }
        public String AdresODbiorcy { get; set; }
        public String KodPocztowyOdbiorcy { get; set; }
        public String MiejscowoscOdbiorcy { get; set; }
        public String IDRozladunku { get; set; }
        public String NazwaRozladunku { get; set; }
        public String AdresRozladunku { get; set; }
        public String KodPocztowyRozladunku { get; set; }
        public String MiejscowoscRozladunku { get; set; }
        public String NumeryZamowienKlienta { get; set; }
        public String NumerDokumentowWZ { get; set; }
        public String NumerReferencyjny { get; set; }
        /// <summary>
        /// Held as a string, unlike the DateTime member of the same name in ChiliReport, so no date
        /// format is enforced here.
        /// </summary>
        public String DataRozladunku { get; set; }
        public String DataZaladunku { get; set; }
        public String TemperaturPrzewozu { get; set; }
        public String TypOpakowania { get; set; }
        public String LiczbaJednostekTransportowych { get; set; }
        public String LiczbaOpakowanWymiennychROP { get; set; }
        public String LiczbaMiejscPaletowych { get; set; }
        /// <summary>
        /// This is the only non-string member; as a decimal it defaults to 0 rather than null when
        /// left unset, so a zero weight and a missing one look the same.
        /// </summary>
        public Decimal Waga { get; set; }
        public String TypTowaru { get; set; }
        public String DostawaWSobote { get; set; }
        public String DostawaWNiedziele { get; set; }
        public String DostawaWSwieto { get; set; }
        public String TrasaFTL { get; set; }
        public String PrzesylkaTransferowa { get; set; }
        public String LiczbaPorzadkowa { get; set; }
        /// <summary>
        /// Five numbered slots of the same type with no shared collection; code that fills them
        /// must address each one by name.
        /// </summary>
        public String DodatkoweOkno1 { get; set; }
        public String DodatkoweOkno2 { get; set; }
        public String DodatkoweOkno3 { get; set; }
        public String DodatkoweOkno4 { get; set; }
        public String DodatkoweOkno5 { get; set; }       
    }
}
