// Stand-in for Restorer.SysRestore, the wrapper of Windows System Restore, which these machines
// lack. It creates no restore point: it only records each request in the system log and returns,
// so SysRestoreForm's worker finishes and the fix goes on. Compiled into SyriRel.exe.
using SyriRel.Logger;

namespace Restorer
{
    public class SysRestore
    {
        /// <summary>
        /// SysRestoreForm passes false; the flag belongs to the host's call and is only recorded.
        /// </summary>
        public static void CreatePoint(bool flag)
        {
            LogManager.Log(Modules.SYSTEM, "System restore point requested (" + flag + "); no System Restore here, none created.");
        }
    }
}
