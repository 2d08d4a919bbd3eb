/*
 * Hands one message box's caption, text and outcome between two parties through static fields, all
 * read and written under one lock. The requester calls Show, and the displaying side polls
 * NeedsShown, which returns the caption and text once and clears the request. The displaying side
 * then reports the outcome with Close, and the requester polls IsClosed to read it.
 */
using System.Windows.Forms;

namespace SyriRel.Controls
{
    public class DialogThread
    {
        private static bool needs_show = false;
        private static bool is_closed = false;
        private static string title;
        private static string text;
        private static DialogResult result;
        private static bool checkbox;
		/// <summary>
		/// Shared lock object; every method takes it before touching the static fields.
		/// </summary>
		private static object showObj = new object();


        public static void Show(string caption, string message)
        {
        	lock (showObj)
        	{
        		needs_show = true;
        		is_closed = false;
        		title = caption;
        		text = message;
        	}
        }

        public static bool NeedsShown(ref string caption, ref string message)
        {
        	lock (showObj)
        	{
	            if (needs_show)
	            {
	                needs_show = false;
	                is_closed = false;
	                message = text;
	                caption = title;
	                return true;
	            }
	            return false;
	        }
        }

        /// <summary>
        /// Only the first Close after a Show or a successful NeedsShown is stored; later calls are
        /// ignored until is_closed is reset.
        /// </summary>
        public static void Close(DialogResult res, bool check)
        {
        	lock (showObj)
        	{
	            if (!is_closed)
	            {
	                result = res;
	                checkbox = check;
	                needs_show = false;
	                is_closed = true;
	            }
            }
        }

        /// <summary>
        /// The ref arguments are written only once the dialog is closed; otherwise they keep the
        /// caller's values.
        /// </summary>
        public static bool IsClosed(ref DialogResult res, ref bool check)
        {
        	lock (showObj)
        	{
	            if (is_closed)
	            {
	                res = result;
	                check = checkbox;
	            }
	            return is_closed;
            }
        }
    }
}
