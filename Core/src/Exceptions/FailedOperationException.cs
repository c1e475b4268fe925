/*
 * An exception that carries a list of failed documents, each with its path and the exception that
 * caused it.
 */
using System;
using System.Collections.Generic;

namespace Core.Exceptions
{
    public class FailedOperationException : Exception
    {
        public struct FailedDocument
        {
            public string Path { get; set; }
            public Exception Reason { get; set; }
        }

        public List<FailedDocument> FailedDocs { get; } = new List<FailedDocument>();
    }
}
