#pragma warning disable 1591

namespace SelriRix.ApplicationService.Processing.CentralService {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CentralService.IService")]
    public interface IService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Authorise", ReplyAction="http://tempuri.org/IService/AuthoriseResponse")]
        SelriRix.Share.Central.AuthorisationStatus Authorise(string serverKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Heartbeat", ReplyAction="http://tempuri.org/IService/HeartbeatResponse")]
        void Heartbeat(System.DateTime date, int clientsConnected, float cpu, float ram);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetScripts", ReplyAction="http://tempuri.org/IService/GetScriptsResponse")]
        SelriRix.Share.Scripts.ScriptList GetScripts();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetScriptHeaders", ReplyAction="http://tempuri.org/IService/GetScriptHeadersResponse")]
        SelriRix.Share.Scripts.ScriptHeaderList GetScriptHeaders();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetScript", ReplyAction="http://tempuri.org/IService/GetScriptResponse")]
        SelriRix.Share.Scripts.Script GetScript(int scriptId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GetCampaignScheduleData", ReplyAction="http://tempuri.org/IService/GetCampaignScheduleDataResponse")]
        string[] GetCampaignScheduleData();
    }
}

#pragma warning restore 1591
