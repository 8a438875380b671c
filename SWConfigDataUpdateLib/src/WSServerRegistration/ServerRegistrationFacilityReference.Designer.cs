using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace SWConfigDataUpdateLib.WSServerRegistration
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [Serializable]
    [DataContract(Name = "TReportingPeriod", Namespace = "http://schemas.datacontract.org/2004/07/SWConfigDataWSLib.Transport")]
    public class TReportingPeriod : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;
        [OptionalField]
        private DateTime m_PeriodBeginField;
        [OptionalField]
        private DateTime m_PeriodEndField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMember]
        public DateTime m_PeriodBegin
        {
            get
            {
                return this.m_PeriodBeginField;
            }
            set
            {
                if ((this.m_PeriodBeginField.Equals(value) != true))
                {
                    this.m_PeriodBeginField = value;
                    this.RaisePropertyChanged("m_PeriodBegin");
                }
            }
        }

        [DataMember]
        public DateTime m_PeriodEnd
        {
            get
            {
                return this.m_PeriodEndField;
            }
            set
            {
                if ((this.m_PeriodEndField.Equals(value) != true))
                {
                    this.m_PeriodEndField = value;
                    this.RaisePropertyChanged("m_PeriodEnd");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DebuggerStepThrough]
    [Serializable]
    [DataContract(Name = "TException", Namespace = "http://schemas.datacontract.org/2004/07/SWConfigDataSharedLib.Exceptions")]
    public class TException : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;
        [OptionalField]
        private string m_MessageField;
        [OptionalField]
        private string m_strTypeField;
        [OptionalField]
        private string m_strXMLField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMember]
        public string m_Message
        {
            get
            {
                return this.m_MessageField;
            }
            set
            {
                if ((object.ReferenceEquals(this.m_MessageField, value) != true))
                {
                    this.m_MessageField = value;
                    this.RaisePropertyChanged("m_Message");
                }
            }
        }

        [DataMember]
        public string m_strType
        {
            get
            {
                return this.m_strTypeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.m_strTypeField, value) != true))
                {
                    this.m_strTypeField = value;
                    this.RaisePropertyChanged("m_strType");
                }
            }
        }

        [DataMember]
        public string m_strXML
        {
            get
            {
                return this.m_strXMLField;
            }
            set
            {
                if ((object.ReferenceEquals(this.m_strXMLField, value) != true))
                {
                    this.m_strXMLField = value;
                    this.RaisePropertyChanged("m_strXML");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ServerRegistrationFacadeClient : ClientBase<IServerRegistrationFacade>, IServerRegistrationFacade
    {
        public ServerRegistrationFacadeClient()
        {
        }

        public ServerRegistrationFacadeClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public ServerRegistrationFacadeClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServerRegistrationFacadeClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServerRegistrationFacadeClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public void TestConnection()
        {
            base.Channel.TestConnection();
        }

        public Guid RegisterClient(out Guid ResellerID, out bool accessGranted, out string ServerSerialNumber, Guid KnwonClientID, Guid KnwonResellerClientID
                                    , string name, string server, string cryptedConnectionString)
        {
            return base.Channel.RegisterClient(out ResellerID, out accessGranted, out ServerSerialNumber, KnwonClientID, KnwonResellerClientID,
                                    name, server, cryptedConnectionString);
        }

        public TReportingPeriod[] GetReportingPeriods(Guid ClientID)
        {
            return base.Channel.GetReportingPeriods(ClientID);
        }
    }
}
