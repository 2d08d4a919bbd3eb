/*
 * Declares one callback taking a string key and an untyped payload.
 */
namespace SyriRel.Controls.Pages
{
	public interface IMessageHandler
	{
		void Message( string key, object e );
	}
}
