namespace Alralor.Synchronisation.Client.AlralorSyncService1_1
{
    using System.Security.Permissions;
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1", ConfigurationName="AlralorSyncService1_1.IAlralorSyncContract", SessionMode=System.ServiceModel.SessionMode.Required)]
    internal interface IAlralorSyncContract
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Sy" +
            "ncStarting", ReplyAction="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Sy" +
            "ncStartingResponse")]
        void SyncStarting();
        
        [System.ServiceModel.OperationContractAttribute(IsTerminating=true, Action="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Sy" +
            "ncComplete", ReplyAction="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Sy" +
            "ncCompleteResponse")]
        bool SyncComplete();

        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Ap" +
            "plyChanges", ReplyAction="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Ap" +
            "plyChangesResponse")]
        Microsoft.Synchronization.Data.SyncContext ApplyChanges(Microsoft.Synchronization.Data.SyncGroupMetadata groupMetadata, System.Data.DataSet dataSet, Microsoft.Synchronization.Data.SyncSession syncSession);

        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Ge" +
            "tChanges", ReplyAction="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Ge" +
            "tChangesResponse")]
        Microsoft.Synchronization.Data.SyncContext GetChanges(Microsoft.Synchronization.Data.SyncGroupMetadata groupMetadata, Microsoft.Synchronization.Data.SyncSession syncSession);

        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Ge" +
            "tSchema", ReplyAction="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Ge" +
            "tSchemaResponse")]
        Microsoft.Synchronization.Data.SyncSchema GetSchema(string[] tableNames, Microsoft.Synchronization.Data.SyncSession syncSession);

        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Ge" +
            "tServerInfo", ReplyAction="http://schemas.zalrevel.com/Alralor/Alralor.Web/Data/v1_1/IAlralorSyncContract/Ge" +
            "tServerInfoResponse")]
        Microsoft.Synchronization.Data.SyncServerInfo GetServerInfo(Microsoft.Synchronization.Data.SyncSession syncSession);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    internal class AlralorSyncContractClient : System.ServiceModel.ClientBase<IAlralorSyncContract>, IAlralorSyncContract
    {
        
        public AlralorSyncContractClient() : 
                base()
        {
        }
        
        public AlralorSyncContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public AlralorSyncContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public AlralorSyncContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public AlralorSyncContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }
        
        public void SyncStarting()
        {
            base.Channel.SyncStarting();
        }
        
        public bool SyncComplete()
        {
            return base.Channel.SyncComplete();
        }
        
        public Microsoft.Synchronization.Data.SyncContext ApplyChanges(Microsoft.Synchronization.Data.SyncGroupMetadata groupMetadata, System.Data.DataSet dataSet, Microsoft.Synchronization.Data.SyncSession syncSession)
        {
            return base.Channel.ApplyChanges(groupMetadata, dataSet, syncSession);
        }
        
        public Microsoft.Synchronization.Data.SyncContext GetChanges(Microsoft.Synchronization.Data.SyncGroupMetadata groupMetadata, Microsoft.Synchronization.Data.SyncSession syncSession)
        {
            return base.Channel.GetChanges(groupMetadata, syncSession);
        }

        public Microsoft.Synchronization.Data.SyncSchema GetSchema(string[] tableNames, Microsoft.Synchronization.Data.SyncSession syncSession)
        {
            return base.Channel.GetSchema(tableNames, syncSession);
        }
        
        public Microsoft.Synchronization.Data.SyncServerInfo GetServerInfo(Microsoft.Synchronization.Data.SyncSession syncSession)
        {
            return base.Channel.GetServerInfo(syncSession);
        }
    }
}
