/*
 * Plain data holder for a tab: system id, title, commands (one empty entry initially) and content
 * text.
 */
using System.Collections.Generic;

namespace lanbenia.pnds.service.tree
{
	public class TabContent
	{
		public string SystemID { get; set; }

		public string Title { get; set; }

		public List<string> Commands { get; set; } = new List<string> { "" };

		public string Content { get; set; } = "";
	} //fin de class
} //fin de namespace
