/*
 * Message with an error list that starts empty and a Clear flag for receivers to read.
 */
using System.Collections.Generic;

using lanbenia.pnds.service.comm.objects;

namespace lanbenia.pnds.viewmodel.messages;

public class ErrorMessage
{
    public List<PnDError> Errors { get; set; } = [];

    public bool Clear { get; set; }
}
