namespace SeldaTecMgr.Product_Key_Service {
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Product_Key_Service.IProdKeyService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IProdKeyService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProdKeyService/isValidActivation", ReplyAction="http://tempuri.org/IProdKeyService/isValidActivationResponse")]
        bool isValidActivation(SeldaTecMgr.Product_Key_Service.InstanceDetails iDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IProdKeyService/wasDeativated", ReplyAction="http://tempuri.org/IProdKeyService/wasDeativatedResponse")]
        bool wasDeativated(string strMachID);
    }
}
