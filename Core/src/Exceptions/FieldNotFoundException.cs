/*
 * A KeyNotFoundException naming a missing field. Its Message is built from FieldName each time it
 * is read, so changing FieldName changes the message.
 */
using System.Collections.Generic;

namespace Core.Exceptions
{
    public class FieldNotFoundException : KeyNotFoundException
    {
        public FieldNotFoundException(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; set; }

        public override string Message => $"Unable to locate field \"{FieldName}\"";
    }
}
