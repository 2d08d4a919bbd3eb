/*
 * Checks a remote XML feed for updates and notices on a background thread and acts on the matching
 * entries. The feed address comes from the registry. check stores whether this is a startup run in
 * the static startup flag and starts checkRoutine on a new thread. checkRoutine collects matching
 * "update" elements into the static links map through processNodeUpdate. On startup runs it also
 * shows "info" elements at once through processNode. It then calls showUpdateDialog, which
 * launches SyriRelUpdater.exe with every collected link. Entries with an id are skipped once they
 * are recorded under the ShownMessages registry key. RootVersion, links and startup are shared
 * static state, so RootVersion must be set before check, and overlapping checks share the same
 * map.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Net;
using Microsoft.Win32;
using SyriRel.DataStore;

using SyriRel.RegistryUtility;
using SyriRel.Logger;
using System.Collections.Generic;
using SyriRel.Settings;

namespace SyriRel.Controls
{
    public class VersionChecker
    {
        /// <summary>
        /// Read once, when the type is first initialized, so a later change to update_url is seen
        /// only after the process restarts.
        /// </summary>
        private static string url=(string) RegistryUtil.GetKey(@"HKLM\Software\SyriRel").GetValue("update_url");
        /// <summary>
        /// One matching update entry: dialog header and text, the link passed to the updater, and
        /// an optional id used for the "shown" record.
        /// </summary>
        private class VersionCheckData
        {
            public String link;
            public String header;
            public String text;
            public String id;
        }

        /// <summary>
        /// The installed version that each feed entry's from/to range is compared against.
        /// </summary>
        private static Version rootVersion;

        public static Version RootVersion
        {
            get { return VersionChecker.rootVersion; }
            set { VersionChecker.rootVersion = value; }
        }

        /// <summary>
        /// Keyed by each entry's "from" version. Two update entries with the same from value make
        /// Dictionary.Add throw, so only the first of them is kept.
        /// </summary>
        static Dictionary<Version, VersionCheckData> links
            = new Dictionary<Version, VersionCheckData>();
        /// <summary>
        /// True for the automatic check; it suppresses the "latest version" and "no updates"
        /// messages and enables the info entries.
        /// </summary>
        private static bool startup=false;
        /// <summary>
        /// Returns a reader over the HTTP response, with a 10000 ms timeout on the request. On any
        /// failure it logs the error and returns null, which makes XmlDoc.Load in checkRoutine
        /// throw and so land in that method's catch.
        /// </summary>
        static XmlReader GetXMLContent(string ContentURL)
        {
            try
            {
                HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(ContentURL);

                Request.Timeout = 10000;

                WebResponse Response = Request.GetResponse();

                Stream ResponseStream = Response.GetResponseStream();

                XmlTextReader XmlReader
                    = new XmlTextReader(ResponseStream);
                // With no resolver, the reader does not fetch external DTDs or entities named in
                // the feed.
                XmlReader.XmlResolver = null;
                return XmlReader;
            }
            catch (Exception ex)
            {
                LogManager.Log(Modules.REMOTE, ex);
                return null;
            }
        }
        private static bool IsWebLink(string link)
        {
            Uri uri;
            return Uri.TryCreate(link, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// reg is the licence state from Helper.CheckSerial on the stored LicenseKey; both node
        /// processors use it to filter entries by their "registered" attribute.
        /// </summary>
        public static void checkRoutine()
        {

            RegistryKey key=RegistryUtil.GetKey(@"HKLM\SOFTWARE\SyriRel\Dashboard");
            string lic=(string) key.GetValue("LicenseKey");
            bool reg=Helper.CheckSerial(lic);
            
            // Cleared first so that a repeated check neither shows old links again nor throws on
            // duplicate keys from the previous run.
            links.Clear();
            try
            {
                 
                XmlDocument XmlDoc
                    = new XmlDocument();
            
                using (XmlReader content = GetXMLContent(url))
                    XmlDoc.Load(content);

                XmlNodeList nlist
                    = XmlDoc.GetElementsByTagName("update");


                XmlNodeList ilist
                    = XmlDoc.GetElementsByTagName("info");

                bool found = false;
                // found becomes true on the first matching update and the conditional keeps it
                // true for the rest of the loop.
                foreach (XmlNode node in nlist) 
                {
                    found=processNodeUpdate(node,reg,"SyriRel Update")?true:found;
                }
                
                if(startup)
                {
                    foreach (XmlNode node in ilist)
                    {
                        processNode(node, reg, "Useful Information");
                    }
                }
                
                // Only a manual check tells the user that nothing applies.
                if (!startup && !found)
                {
                    new Dialogs.RDMessageBox().show("SyriRel Update", "You have the latest version");
                }
                // Called even when no update matched; it returns at once when links is empty.
                showUpdateDialog();
            }
            catch (Exception ex)
            {
                LogManager.Log(Modules.REMOTE, ex);
                // Errors during the startup check are only logged, with no message to the user.
                if (!startup)
                {
                    new Dialogs.RDMessageBox().show("SyriRel Update", "No updates available at the moment");
                }
            }
        }

         
        /// <summary>
        /// startup is set before the thread starts, and checkRoutine and the node processors read
        /// it from that thread.
        /// </summary>
        public static void check(bool atStartup)
        {
            startup = atStartup;
            System.Threading.Thread th = new System.Threading.Thread(checkRoutine);

            th.Start();
        }

        /// <summary>
        /// Returns true when the entry's range holds the current version (from ≤ current ≤ to) and
        /// the licence filter passes. For example, from "1.0" and to "1.5" match 1.2 but not 1.6. A
        /// missing from, to, text, link or registered attribute throws inside the try, which is
        /// logged, and the method returns false.
        /// </summary>
        static bool processNode(XmlNode node,bool reg,String header)
        {
            bool ret=false;
            try{
                String id = null;
                try
                {
                    id = node.Attributes["id"].Value;
                }catch(Exception ex0){}
                // An id already listed under ShownMessages means the user chose not to see this
                // message again.
                if (id != null && startup)
                {
                    try
                    {
                        RegistryKey key=RegistryUtil.GetKey(@"HKLM\SOFTWARE\SyriRel\ShownMessages");
                        if (key != null && key.GetValue(id) != null)
                            return false;
                    }
                    catch (Exception ex0)
                    {
                    }
                }
                String from_version=node.Attributes["from"].Value;
                String to_version=node.Attributes["to"].Value;
                String text= node.Attributes["text"].Value;
                String link = node.Attributes["link"].Value;
                String registered=node.Attributes["registered"].Value;
            
                Version from=new Version(from_version);
                Version to = new Version(to_version);
                Version current = RootVersion;
                if(from.CompareTo(current)>0) //the version is from higher version
                    return false;
                
                if(to.CompareTo(current)<0) // the version is to lower version
                    return false;

                // check if registered

                if(registered=="yes" && !reg)
                    return false;
                // "yes" limits the entry to licensed installs and "no" to unlicensed ones; any
                // other value matches both.
                if(registered=="no")
                    if(reg)
                        return false;


                ret = true;
                if (id != null)
                {
                    // Show starts the dialog, and this background thread polls IsClosed every 100
                    // ms until it closes, receiving the button pressed and the "show again"
                    // choice.
                    DialogThread.Show(header, text);
                    DialogResult dr = DialogResult.OK;
                    bool showAgain = false;
                    while (!DialogThread.IsClosed(ref dr, ref showAgain))
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    // Unless the user asked to see it again, the id is stored with the value "1"
                    // so later startup runs skip it. Registry errors are ignored, in which case
                    // the message appears again.
                    if (!showAgain)
                    {
                        try
                        {
                            // CreateKey makes sure the key exists, and it is then reopened for
                            // writing.
                            RegistryKey baseKey = RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel\ShownMessages");
                            baseKey = RegistryUtil.GetWritableKey(@"HKLM\SOFTWARE\SyriRel\ShownMessages");
                            baseKey.SetValue(id, "1");
                            baseKey.Close();
                        }catch(Exception ex1){}

                    }
                    // The link opens only on Yes and only when it is an http or https address.
                    if (dr == DialogResult.Yes && IsWebLink(link))
                        System.Diagnostics.Process.Start(link);
                }
                else
                {
                    // Entries without an id are never recorded, so they are shown on every startup
                    // run that matches.
                    bool showAgain = false;
                    DialogThread.Show(header,(text));
                    DialogResult dr = DialogResult.OK;
                    while (!DialogThread.IsClosed(ref dr, ref showAgain))
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    if (dr == DialogResult.Yes && IsWebLink(link))
                        System.Diagnostics.Process.Start(link);
                }
            }catch(Exception ex){
                LogManager.Log(Modules.REMOTE, ex);
            }
            return ret;
        }
            
        /// <summary>
        /// Collects instead of showing. Only the upper bound is checked here, so from 2.0 and to
        /// 2.3 match 2.1 and also 1.0, but not 2.4. The ShownMessages filter applies on every run,
        /// not only at startup. The entry's from version becomes its key in links.
        /// </summary>
        static bool processNodeUpdate(XmlNode node,bool reg,String header)
        {
            bool ret=false;
            try{
                String id = null;
                try{id=node.Attributes["id"].Value;}catch(Exception ex0){}
                if (id != null)
                {
                    try
                    {
                        RegistryKey key=RegistryUtil.GetKey(@"HKLM\SOFTWARE\SyriRel\ShownMessages");
                        if (key != null && key.GetValue(id) != null)
                            return false;
                    }
                    catch (Exception ex0)
                    {
                    }
                }
                String from_version=node.Attributes["from"].Value;
                String to_version=node.Attributes["to"].Value;
                String text= node.Attributes["text"].Value;
                String link = node.Attributes["link"].Value;
                String registered=node.Attributes["registered"].Value;
            
                Version from=new Version(from_version);
                Version to = new Version(to_version);
                Version current = RootVersion;
                
                VersionCheckData data=new VersionCheckData();
                
                if(to.CompareTo(current)<0) // the version is to lower version
                    return false;

                // check if registered
                if(registered=="yes" && !reg)
                    return false;
                if (registered == "no")
                    if(reg)
                        return false;
                
                
                ret = true;
               
                data.header=header;
                
                data.link=link;
                
                data.text=text;
                data.id = id;
                // If Add throws for a duplicate from version, the catch logs it, and ret is
                // already true, so the method still returns true.
                links.Add(from,data);
                
            }catch(Exception ex){
                LogManager.Log(Modules.REMOTE, ex);
            }
            return ret;
        }
            
        /// <summary>
        /// Header, text and id come from whichever entry the dictionary yields first. Every link is
        /// appended with a leading space, so links "a" and "b" become " a b", and that string is
        /// the updater's argument list.
        /// </summary>
        private static void showUpdateDialog()
        {
            if(links.Count==0)
                return;
            


            String allLinks="";
            int count=0;
            VersionCheckData first=new VersionCheckData();
            
            foreach(Version v in links.Keys)
            {
                if(count==0)
                {
                    first=links[v];
                    
                }
                
                allLinks=allLinks+" "+links[v].link;
                count++;
            }
            
           
            // With an id, the prompt works as in processNode: the id is recorded unless the user
            // asks to see it again. When prompt_update is off, the updater starts with no dialog
            // and nothing is recorded.
            if (first.id != null)
            {
                if (SettingsManager.getBoolOption("prompt_update"))
                {
                    bool showAgain = false;
                    DialogThread.Show(first.header, first.text);
                    DialogResult dr = DialogResult.OK;
                    while (!DialogThread.IsClosed(ref dr, ref showAgain))
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    if (!showAgain)
                    {
                        try
                        {
                            RegistryKey baseKey = RegistryUtil.CreateKey(@"HKLM\SOFTWARE\SyriRel\ShownMessages");
                            baseKey = RegistryUtil.GetWritableKey(@"HKLM\SOFTWARE\SyriRel\ShownMessages");
                            baseKey.SetValue(first.id, "1");
                            baseKey.Close();
                        }
                        catch (Exception ex1) { }

                    }
                    // The updater runs from Store.Path only after the user answers Yes.
                    if (dr == DialogResult.Yes)
                        Helper.StartProcess(DataStore.Store.Path + @"/SyriRelUpdater.exe", allLinks);
                }
                else
                {
                    Helper.StartProcess(DataStore.Store.Path + @"/SyriRelUpdater.exe", allLinks);
                }
            }
            else
            {
                // Without an id, the same prompt or direct start applies, but the choice is never
                // recorded.
                if (SettingsManager.getBoolOption("prompt_update"))
                {
                    bool showAgain = false;
                    DialogThread.Show(first.header, first.text);
                    DialogResult dr = DialogResult.OK;
                    while (!DialogThread.IsClosed(ref dr, ref showAgain))
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    if (dr == DialogResult.Yes)
                        Helper.StartProcess(DataStore.Store.Path + @"/SyriRelUpdater.exe", allLinks);
                }
                else
                {
                    Helper.StartProcess(DataStore.Store.Path + @"/SyriRelUpdater.exe", allLinks);
                }
            }
        }
            
    }
        
}
