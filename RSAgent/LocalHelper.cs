using System.Text;
using Microsoft.Win32;
using System.Diagnostics;

namespace RSAgent
{
    class LocalHelper
    {
        public static void OpenSupportPage()
        {
            // Throws if the SyriRel key is missing, because GetKey then returns null.
            string URL = (string)RegistryUtil.GetKey(@"HKLM\Software\SyriRel").GetValue("SupportURL");
            OpenBrowser(URL);
        }

        public static void OpenRegistrationPage()
        {
            
            string URL = (string)RegistryUtil.GetKey(@"HKLM\Software\SyriRel").GetValue("RegistrationURL");
            string suffix = (string)RegistryUtil.GetKey(@"HKLM\Software\SyriRel").GetValue("RegistrationURLSuffix");

            string obfuscation_key = "SWEETDREAMS";

            // A missing suffix decodes to an empty string, so the URL gets no query part.
            if(suffix == null)
                suffix = "";

            System.Text.ASCIIEncoding asciiEncoding = new System.Text.ASCIIEncoding(); 
            byte[] suffix_bytes = asciiEncoding.GetBytes(suffix);
            byte[] key_bytes = asciiEncoding.GetBytes(obfuscation_key);
            string hex_string = asciiEncoding.GetString(suffix_bytes);

            //first translate to binary
            suffix_bytes = new byte[suffix_bytes.Length/2];
            // Each pair of characters is one byte, with each character counted from 'A' as a
            // nibble: "BC" gives 1*16+2 = 18. The byte at the matching position of the cycling key
            // is then subtracted. An odd trailing character is ignored.
            for(int i=0; i<suffix_bytes.Length; i++){
                suffix_bytes[i] = (byte)((hex_string[2*i]-65)*16 +( hex_string[2*i+1]-65));
                suffix_bytes[i] =  (byte)(suffix_bytes[i]- key_bytes[i%key_bytes.Length]);
            }
             
            suffix = asciiEncoding.GetString(suffix_bytes);

            // The query separator is added only when something was decoded.
            if (suffix != "")
                suffix = "?" + suffix;

            OpenBrowser(URL + suffix);
        }

        public static void OpenBrowser(string URL)
        {
            Process objProcess = new System.Diagnostics.Process();
            // FileProtocolHandler passes the URL to the handler registered for its scheme,
            // normally the default browser.
            objProcess.StartInfo.FileName = "rundll32.exe";
            objProcess.StartInfo.Arguments = "url.dll,FileProtocolHandler " + URL;
            objProcess.StartInfo.UseShellExecute = true;
            objProcess.Start();
        }
    }
}
