using System;

namespace Desktop.Components.QueuedTextBox
{
	/// <summary>
	/// Delegate defining GoBack event handler format.
	/// </summary>
	public delegate void GoBackEventHandler( object sender, QueuedTextBoxEventArgs e );
}
