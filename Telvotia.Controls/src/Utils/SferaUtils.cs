/*
 * Starts Subiekt through the InsERT GT object: it loads the configuration from xmlPath, launches
 * the program and returns the Subiekt object. Any exception is logged and results in a null
 * return.
 */
using System;
using System.Windows.Forms;
using InsERT;

namespace Telvotia
{
    
    public class SferaUtils
    {
        public static InsERT.Subiekt UruchomSubiekta(string xmlPath)
        {
            try
            {
                InsERT.GT gt = new InsERT.GTClass();
                gt.Produkt = ProduktEnum.gtaProduktSubiekt;
                gt.Konfiguracja = xmlPath;
                gt.Wczytaj(xmlPath);
                return (InsERT.Subiekt)gt.Uruchom(0, 0);
            }
            catch (Exception e)
            {
                BriralorLog.getInstance().LogError("błąd uruchomienia Subiekta " + e.Message);
                return null;
            }
        }
    }
}
