namespace SeldaTecMgr.Product_Key_Service {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ProdKeyServiceClient : System.ServiceModel.ClientBase<IProdKeyService>, IProdKeyService {
        
        public ProdKeyServiceClient() {
        }
        
        public ProdKeyServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ProdKeyServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ProdKeyServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ProdKeyServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool isValidActivation(InstanceDetails iDetails) {
            return base.Channel.isValidActivation(iDetails);
        }

        public bool wasDeativated(string strMachID) {
            return base.Channel.wasDeativated(strMachID);
        }
    }
}
