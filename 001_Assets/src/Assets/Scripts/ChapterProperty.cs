/*
 * Links a chapter number to a message label and its level names.
 */
using System.Collections.Generic;

namespace Forest
{
	public class ChapterProperty
	{
		public int chapter { get; set; }
		public string messageLabel { get; set; }
		public List<string> levels { get; set; }
	}
}
