/*
 * A lazily created single instance whose GetName gives the application domain's friendly name
 * without its extension; the registry keys used elsewhere are built from it.
 */
using System;
using System.IO;

namespace Telvotia
{
    public class BriralorApplication
    {
        private static BriralorApplication _instance;

        public static BriralorApplication getInstance()
        {
            if (_instance == null)
            {
                _instance = new BriralorApplication();
            }
            return _instance;
        }

        public string GetName()
        {
            return Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
        }
    }
}
