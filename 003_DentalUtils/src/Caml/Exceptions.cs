/*
 * Exception types for CAML processing. The internal types build their messages with String.Format.
 * CamlAnalysisException is the public one, and it is thrown by the analyzers and the factory.
 */
using System;

namespace Dental.Utils.Caml
{
    internal class GenericException : Exception
    {
        /// <summary>
        /// The message is a format string filled from args.
        /// </summary>
        public GenericException(string message, params object[] args)
            : base(String.Format(message, args))
        {
        }
    }

    internal class IncorrectCamlException : Exception
    {
        public IncorrectCamlException(string tag)
            : base(String.Format("Caml specified for tag '{0}' can not be translated to code", tag))
        {
        }
    }

    internal class XmlNotWellFormedException : GenericException
    {
        public XmlNotWellFormedException()
            : base("Xml not well formed: it should be valid xml within <Conditions></Conditions> tags")
        {
        }
    }

    public class CamlAnalysisException : Exception
    {
        public CamlAnalysisException(string msg) : base(msg) { }
    }
}
