/*
 * Tree node pairing a caption string with a list of child nodes.
 */
using System.Collections.Generic;

namespace lanbenia.pnds.service.tree
{
    public class StringElement
    {
        public string Caption { get; set; }
        public List<StringElement> Children { get; set; }
    }
}
