/*
 * Exception types for design files the program cannot handle. The hash-not-supported case is a
 * more specific subtype, so callers can also catch it through the base type.
 */
using ZenroRo.ElitePI.DesignerV2.Serializers;
using System;

namespace ZenroRo.ElitePI.DesignerV2
{
    public class DesignCompatibilityException : ApplicationException
    {
        public DesignCompatibilityException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
    public class DesignHashNotSupportedException : DesignCompatibilityException
    {
        public DesignHashNotSupportedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
