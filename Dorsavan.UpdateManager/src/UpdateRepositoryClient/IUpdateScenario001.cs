namespace Dorsavan.UpdateManager.UpdateRepositoryClient {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://webservices.vendor.example/", ConfigurationName="UpdateRepositoryClient.IUpdateScenario001")]
    public interface IUpdateScenario001 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservices.vendor.example/IUpdateScenario001/CheckForUpdate", ReplyAction="http://webservices.vendor.example/IUpdateScenario001/CheckForUpdateResponse")]
        CheckForUpdateResponse CheckForUpdate(CheckForUpdateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://webservices.vendor.example/IUpdateScenario001/GetPackage", ReplyAction="http://webservices.vendor.example/IUpdateScenario001/GetPackageResponse")]
        System.IO.Stream GetPackage(GetPackageRequest request);
    }
    

}
