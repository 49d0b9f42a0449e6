/*
 * Exception type with only a parameterless constructor, adding nothing to Exception.
 */
using System;

namespace Quavelix.Domain.Exceptions
{
    public class CorruptedDatabaseException : Exception
    {
        public CorruptedDatabaseException()
        {
            
        }
    }
}
