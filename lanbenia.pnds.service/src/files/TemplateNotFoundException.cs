/*
 * Exception raised when a template lookup finds no match; its constructors only forward message
 * and inner exception to Exception.
 */
using System;

namespace lanbenia.pnds.service.files;

public class TemplateNotFoundException : Exception
{
    public TemplateNotFoundException()
    {
    }

    public TemplateNotFoundException(string message)
        : base(message)
    {
    }

    public TemplateNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
