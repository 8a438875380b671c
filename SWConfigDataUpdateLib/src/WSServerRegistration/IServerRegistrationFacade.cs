namespace SWConfigDataUpdateLib.WSServerRegistration {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WSServerRegistration.IServerRegistrationFacade")]
    public interface IServerRegistrationFacade {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServerRegistrationFacade/TestConnection", ReplyAction="http://tempuri.org/IServerRegistrationFacade/TestConnectionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TException), Action="http://tempuri.org/IServerRegistrationFacade/TestConnectionTExceptionFault", Name="TException", Namespace="http://schemas.datacontract.org/2004/07/SWConfigDataSharedLib.Exceptions")]
        void TestConnection();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServerRegistrationFacade/RegisterClient", ReplyAction="http://tempuri.org/IServerRegistrationFacade/RegisterClientResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TException), Action="http://tempuri.org/IServerRegistrationFacade/RegisterClientTExceptionFault", Name="TException", Namespace="http://schemas.datacontract.org/2004/07/SWConfigDataSharedLib.Exceptions")]
        System.Guid RegisterClient(out System.Guid ResellerID, out bool accessGranted, out string ServerSerialNumber, System.Guid KnwonClientID, System.Guid KnwonResellerClientID, string name, string server, string cryptedConnectionString);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServerRegistrationFacade/GetReportingPeriods", ReplyAction="http://tempuri.org/IServerRegistrationFacade/GetReportingPeriodsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TException), Action="http://tempuri.org/IServerRegistrationFacade/GetReportingPeriodsTExceptionFault", Name="TException", Namespace="http://schemas.datacontract.org/2004/07/SWConfigDataSharedLib.Exceptions")]
        TReportingPeriod[] GetReportingPeriods(System.Guid ClientID);
    }
}
