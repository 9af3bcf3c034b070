// Stand-in for InsERT Sfera, the COM API of Subiekt GT, which can't be had here and runs only
// with InsERT's paid licence. It holds only the interop types and members that the project calls.
// There is no Sfera licence, so GT.Uruchom always fails: Subiekt is never started.
using System.Runtime.InteropServices;

namespace InsERT
{
    public enum ProduktEnum
    {
        gtaProduktSubiekt = 1
    }

    public enum AutentykacjaEnum
    {
        gtaAutentykacjaWindows = 1,
        gtaAutentykacjaMieszana = 2
    }

    public enum KontrahentTypEnum
    {
        gtaKontrahentTypFirma = 2
    }

    public interface GT
    {
        ProduktEnum Produkt { get; set; }
        string Konfiguracja { get; set; }
        string Serwer { get; set; }
        string Baza { get; set; }
        AutentykacjaEnum Autentykacja { get; set; }
        string Uzytkownik { get; set; }
        string UzytkownikHaslo { get; set; }
        string Operator { get; set; }
        string OperatorHaslo { get; set; }
        void Wczytaj(string strPlik);
        object Uruchom(int iDopasujOperatora, int iTryb);
    }

    public class GTClass : GT
    {
        public ProduktEnum Produkt { get; set; }
        public string Konfiguracja { get; set; }
        public string Serwer { get; set; }
        public string Baza { get; set; }
        public AutentykacjaEnum Autentykacja { get; set; }
        public string Uzytkownik { get; set; }
        public string UzytkownikHaslo { get; set; }
        public string Operator { get; set; }
        public string OperatorHaslo { get; set; }

        public void Wczytaj(string strPlik)
        {
            Konfiguracja = strPlik;
        }

        public object Uruchom(int iDopasujOperatora, int iTryb)
        {
            throw new COMException("Brak licencji Sfery: nie można uruchomić produktu " + Produkt);
        }
    }

    public interface Kontrahenci
    {
        object Dodaj();
    }

    public interface Kontrahent
    {
        string Nazwa { get; set; }
        string NazwaPelna { get; set; }
        string Symbol { get; set; }
        KontrahentTypEnum Typ { get; set; }
        object Identyfikator { get; }
        void Zapisz();
    }

    public interface Subiekt
    {
        Kontrahenci Kontrahenci { get; }
    }
}
