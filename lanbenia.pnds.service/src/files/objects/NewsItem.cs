/*
 * A news entry with id, caption, description, an active flag and a Start to End span.
 */
using System;

namespace lanbenia.pnds.service.files.objects;

public class NewsItem
{
    public int Id { get; set; }
    public string Caption { get; set; }
    public string Description { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public bool Active { get; set; }
}
