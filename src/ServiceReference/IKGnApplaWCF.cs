using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KGnApplaBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", 
                    ConfigurationName = "ServiceReference.IKGnApplaWCF",
                    SessionMode = SessionMode.Required)]
    public interface IKGnApplaWCF
    {
        [OperationContract(Action = "http://kactus/IKGnApplaWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKGnApplaWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/AS_GetRecords", ReplyAction = "http://kactus/IKGnApplaWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/AS_DataRequest", ReplyAction = "http://kactus/IKGnApplaWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKGnApplaWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/AS_GetParams", ReplyAction = "http://kactus/IKGnApplaWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/AS_RowRequest", ReplyAction = "http://kactus/IKGnApplaWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/AS_Execute", ReplyAction = "http://kactus/IKGnApplaWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/ProgramLogin", ReplyAction = "http://kactus/IKGnApplaWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/Generic", ReplyAction = "http://kactus/IKGnApplaWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKGnApplaWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKGnApplaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKGnApplaWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/GenerarRMT", ReplyAction = "http://kactus/IKGnApplaWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKGnApplaWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKGnApplaWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [OperationContract(Action = "http://kactus/IKGnApplaWCF/EjecutarSQL", ReplyAction = "http://kactus/IKGnApplaWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        
    }
}
