/*
 * Workflow exception whose Message is built from its error code and parameters, with a prefix that
 * subclasses can override.
 */
using System;

namespace VALRELIO.Workflow.Common
{
    /// <summary>
    /// Error identified by a code such as "000001$INPUT_VARIABLE_EMPTY"; a code without '$' is a plain message.
    /// </summary>
    public class VALRELIOWorkflowException : Exception
    {
        /// <summary>
        /// Passes a null inner exception to the full constructor.
        /// </summary>
        public VALRELIOWorkflowException(string errorCode, params object[] parameters)
            : this(null, errorCode, parameters)
        {
        }

        public VALRELIOWorkflowException(Exception innerException, string errorCode, params object[] parameters)
            : base(errorCode, innerException)
        {
            ErrorCode = errorCode;
            Parameters = parameters;
        }

        public string ErrorCode { get; }

        public object[] Parameters { get; }

        protected virtual string ErrorCodePrefix
        {
            get { return "WORKFLOW"; }
        }

        public override string Message
        {
            get
            {
                // Without '$' the code is the whole message and Parameters are ignored; a null
                // code gives an empty string.
                if (ErrorCode == null || ErrorCode.IndexOf('$') < 0)
                    return ErrorCode ?? "";
                // Example: code "000001$X" with parameters 3 and "a" gives "WORKFLOW-000001$X: 3,
                // a"; with no parameters it gives "WORKFLOW-000001$X".
                string message = ErrorCodePrefix + "-" + ErrorCode;
                if (Parameters != null && Parameters.Length > 0)
                    message += ": " + string.Join(", ", Parameters);
                return message;
            }
        }
    }
}
