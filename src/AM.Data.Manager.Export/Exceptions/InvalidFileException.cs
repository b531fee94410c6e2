/*
 * Exception for rejected files; the tests expect ImportFromTemp to throw it for malformed
 * environment archives.
 */
using System;

namespace AM.Data.Manager.Export.Exceptions
{
    public class InvalidFileException : Exception
    {
        public InvalidFileException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
