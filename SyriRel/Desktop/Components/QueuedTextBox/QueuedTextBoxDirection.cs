/*
 * Defines a two-valued direction and an event-args class that pairs it with a string to insert.
 * The constructor assigns both through the public setters, and both stay writable afterwards.
 */
using System;

namespace Desktop.Components.QueuedTextBox
{
	public enum QueuedTextBoxDirection
	{
		Forward,
		Backward
	}

    public class QueuedTextBoxEventArgs : System.EventArgs
    {
        private QueuedTextBoxDirection direction;
        private string dataToInsert;

        public string DataToInsert
        {
            get { return dataToInsert; }
            set { dataToInsert = value; }
        }

        public QueuedTextBoxDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        /// <summary>
        /// Neither argument is checked, so dataToInsert may be null or empty.
        /// </summary>
        public QueuedTextBoxEventArgs(QueuedTextBoxDirection direction, string dataToInsert)
        {
            Direction = direction;
            DataToInsert = dataToInsert;
        }
    }
}
