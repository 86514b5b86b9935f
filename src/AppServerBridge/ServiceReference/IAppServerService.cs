using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace AppServerBridge.ServiceReference
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmRfoceWCF", SessionMode = SessionMode.Required)]
	public interface IAppServerService
	{
		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmRfoceWCF/AS_ApplyUpdatesResponse")]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRfoceWCF/AS_GetRecordsResponse")]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmRfoceWCF/AS_DataRequestResponse")]
		object AS_DataRequest(string ProviderName, object[] Data);

		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmRfoceWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmRfoceWCF/AS_GetParamsResponse")]
		object AS_GetParams(string ProviderName, ref object OwnerData);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRfoceWCF/AS_RowRequestResponse")]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/AS_Execute", ReplyAction = "http://kactus/IKNmRfoceWCF/AS_ExecuteResponse")]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmRfoceWCF/ProgramLoginResponse")]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/Generic", ReplyAction = "http://kactus/IKNmRfoceWCF/GenericResponse")]
		int Generic(object[] pDataIN, out object[] pDataOUT);

		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmRfoceWCF/BuscarFechaServidorResponse")]
		DateTime BuscarFechaServidor();

		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmRfoceWCF/ActualizarSalidasResponse")]
		void ActualizarSalidas(string pStCodProg);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmRfoceWCF/BuscarPathProgramaArregloResponse")]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmRfoceWCF/GenerarRMTResponse")]
		int GenerarRMT(object[] pDataIN);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmRfoceWCF/AsignaEmpresaResponse")]
		void AsignaEmpresa(object[] pDataIN);

		[ServiceKnownType(typeof(object[]))]
		[OperationContract(Action = "http://kactus/IKNmRfoceWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmRfoceWCF/EjecutarSQLResponse")]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
	}
}
