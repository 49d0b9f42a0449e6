namespace SelriRix.ApplicationService.Processing.CentralService {
    using System;
    using System.Diagnostics;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ServiceClient : System.ServiceModel.ClientBase<IService>, IService {
        
        public ServiceClient() {
        }
        
        public ServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public SelriRix.Share.Central.AuthorisationStatus Authorise(string serverKey) {
            return base.Channel.Authorise(serverKey);
        }
        
        public void Heartbeat(System.DateTime date, int clientsConnected, float cpu, float ram) {
            base.Channel.Heartbeat(date, clientsConnected, cpu, ram);
        }
        
        public SelriRix.Share.Scripts.ScriptList GetScripts() {
            return base.Channel.GetScripts();
        }
        
        public SelriRix.Share.Scripts.ScriptHeaderList GetScriptHeaders() {
            return base.Channel.GetScriptHeaders();
        }
        
        public SelriRix.Share.Scripts.Script GetScript(int scriptId) {
            return base.Channel.GetScript(scriptId);
        }
        
        public string[] GetCampaignScheduleData() {
            return base.Channel.GetCampaignScheduleData();
        }
    }
}
