/*
 * Exception for a value that could not be written to a controller object. Its message joins a
 * resource prefix, the object's hex index and sub-index, and the value; with a null object the
 * index parts are empty.
 */
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.Properties;
using System;

namespace lanbenia.pnds.service.project.exceptions
{
    /// <summary>
    /// A value could not be written to the object.
    /// </summary>
    public class WriteErrorException : Exception
    {
        public WriteErrorException(ControllerObject controllerObject, string value)
            : base($"{Resources.FormatStr_WriteErrorException}: {controllerObject?.IndexAsHex}:{controllerObject?.SubIndexAsHex} = {value}")
        {
            ControllerObject = controllerObject;
            Value = value;
        }

        public ControllerObject ControllerObject { get; }

        public string Value { get; }
    }
}
