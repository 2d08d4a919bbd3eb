using System;

namespace Desktop.Components.QueuedTextBox
{
	/// <summary>
	/// Delegate defining GoNext event handler format.
	/// </summary>
	public delegate void GoNextEventHandler( object sender, QueuedTextBoxEventArgs e );
}
