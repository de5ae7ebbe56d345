/*
 * Exception that carries a TAPI error code alongside the message. The code survives serialization
 * under the "ErrorCode" key. Constructors without an errorCode argument leave the code at 0.
 */
namespace Cyteren.Tsp.Telephony
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    [Serializable]
    public class TapiException : Exception
    {
        private int m_ErrorCode;

        public TapiException(string message, int errorCode, Exception innerException)
            : base(message, innerException)
        {
            m_ErrorCode = errorCode;
        }

        public TapiException(string message, int errorCode)
            : base(message)
        {
            m_ErrorCode = errorCode;
        }

        public TapiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public TapiException(string message)
            : base(message)
        {
        }

        public TapiException()
        {
        }

        /// <summary>
        /// Deserialization constructor that reads back the code written by GetObjectData. A missing
        /// "ErrorCode" entry makes GetInt32 throw.
        /// </summary>
        protected TapiException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            m_ErrorCode = info.GetInt32("ErrorCode");
        }

        /// <summary>
        /// Writes the error code after the base data, under the same key the deserialization
        /// constructor reads.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", m_ErrorCode);
        }

        #region Properties

        public int ErrorCode
        {
            get
            {
                return m_ErrorCode;
            }
        }
        #endregion
    }
}
