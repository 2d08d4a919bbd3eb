/*
 * Reads SyriRel URLs from HKLM\Software\SyriRel in the registry and opens them in the default
 * browser through rundll32. The registration suffix is stored encoded, so it is decoded before
 * being appended as a query string.
 */
using System.Text;
using System.Diagnostics;
using SyriRel.RegistryUtility;

namespace SyriRelControls
{
    class LocalHelper
    {
        public static void OpenSupportPage()
        {
			string URL=(string)RegistryUtil.GetKey(@"HKLM\Software\SyriRel").GetValue("SupportURL");
            OpenBrowser(URL);
        }

        public static void OpenRegistrationPage()
        {
			string URL=(string)RegistryUtil.GetKey(@"HKLM\Software\SyriRel").GetValue("RegistrationURL");
            string URLSuffix=(string)RegistryUtil.GetKey(@"HKLM\Software\SyriRel").GetValue("RegistrationURLSuffix");
            if (URLSuffix==null) URLSuffix="";

            string KEY="YOUR_URL_KEY";

            ASCIIEncoding aes = new ASCIIEncoding();
            byte[] buffer=aes.GetBytes(URLSuffix);
            byte[] key=aes.GetBytes(KEY);

            string s=aes.GetString(buffer);
            // Each pair of letters encodes one byte, so an odd trailing character is ignored.
            byte[] str=new byte[buffer.Length/2];
            for (int i=0; i<str.Length; i++)
            {
                // Each letter minus 'A' is one nibble, so "BC" gives 1*16+2=18. Subtracting the
                // cycling key byte then wraps within 0–255.
                str[i]=(byte)((s[2*i]-65)*16+(s[2*i+1]-65));
                str[i]-=key[i%key.Length];
            }

            URLSuffix=aes.GetString(str);

            // A missing or empty suffix adds no '?' to the URL.
            if (URLSuffix!="") URLSuffix="?"+URLSuffix;

            OpenBrowser(URL+URLSuffix);
        }

        public static void OpenBrowser(string URL)
        {
            Process p=new Process();
            p.StartInfo.FileName="rundll32.exe";
            p.StartInfo.Arguments="url.dll,FileProtocolHandler "+URL;
            
            p.StartInfo.UseShellExecute=true;
            p.Start();        
        }
    }
}
