/*
 * Base for pages that receive keyed messages through the abstract Message method.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;

namespace SyriRel.Controls
{
    public abstract class SyriRelPage : UserControl, Pages.IMessageHandler
    {
        public abstract void Message(string key, object e);
    }
}
