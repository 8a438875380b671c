using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace IpPbxConfig
{
    /// <summary>
    /// Exception thrown when the configuration cannot proceed.
    /// </summary>
    ///
    ///
    [Serializable]
    public class IpPbxConfigException : Exception
    {
        /// <summary>
        /// Gets or sets exit code
        /// </summary>
        ///
        public ExitCode ExitCode { get; set; } = ExitCode.Exception;

        /// <summary>
        /// Initializes new IpPbxConfigException.
        /// </summary>
        ///
        public IpPbxConfigException()
        {
        }

        /// <summary>
        /// Initializes new IpPbxConfigException.
        /// </summary>
        ///
        public IpPbxConfigException(ExitCode exitCode)
        {
            // Without an exit code the property keeps its default, ExitCode.Exception. Only the
            // two constructors taking an ExitCode change it.
            this.ExitCode = exitCode;
        }

        /// <summary>
        /// Initializes new IpPbxConfigException.
        /// </summary>
        ///
        public IpPbxConfigException(ExitCode exitCode, string message)
            : base(message)
        {
            // The message and exit code are stored separately, so the process exit code does not
            // depend on the message text.
            this.ExitCode = exitCode;
        }
        /// <summary>
        /// Initializes new IpPbxConfigException.
        /// </summary>
        ///
        public IpPbxConfigException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes new IpPbxConfigException.
        /// </summary>
        ///
        public IpPbxConfigException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes new IpPbxConfigException.
        /// </summary>
        ///
        protected IpPbxConfigException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.ExitCode = (ExitCode)info.GetValue("ExitCode", typeof(ExitCode));
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        ///
        /// <PermissionSet>
        ///   <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter" />
        /// </PermissionSet>
        ///
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Add values for serialization
            base.GetObjectData(info, context);
            // Stores the exit code under the key "ExitCode" so a serialized copy keeps it; the
            // protected deserializing constructor reads it back.
            info.AddValue("ExitCode", ExitCode, typeof(ExitCode));
        }
    }
}
