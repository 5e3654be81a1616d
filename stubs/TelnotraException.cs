// Replacement of the outside library's exception (Telnotra.Exceptions), written for this project.
using System;

namespace Telnotra.Exceptions
{
    /// <summary>
    /// Error de una regla de negocio, con su mensaje ya formateado con los argumentos dados.
    /// </summary>
    public class TelnotraException : Exception
    {
        public TelnotraException(string message, params object[] args)
            : base(string.Format(message, args))
        {
        }
    }
}
