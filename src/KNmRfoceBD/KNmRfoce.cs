/*
 * Lets COM clients call a WCF session service: each method forwards to the channel in com and
 * turns failures into COMException. Set_Appserver must run first to build the channel, and
 * ProgramLogin records the login input so InicializaServer can rebuild the channel and log in
 * again. AS_ApplyUpdates, AS_GetRecords, AS_DataRequest, AS_GetProviderNames, AS_GetParams,
 * AS_RowRequest and EjecutarSQL reconnect and repeat the call once after a CommunicationException.
 * Of these, only AS_ApplyUpdates, AS_GetRecords and EjecutarSQL do the same after a
 * TimeoutException. Server fault messages pass through unchanged, and other errors are prefixed
 * with their exception type name.
 */
using KactusDiscovery;
using AppServerBridge.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmRfoceBD
{
	/// <summary>
	/// AutoDual exposes every public method on the class interface, including the IAppServer
	/// members, to both early-bound and late-bound COM clients.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ProgId("KNmRfoceBD.KNmRfoce")]
	[Guid("471F5D7E-B5B2-4F3C-BFAE-DB6B09E2F854")]
	public class KNmRfoce : IKNmRfoce, IAppServer, IDisposable
	{
		/// <summary>
		/// This field is replaced on every Set_Appserver and on every reconnect, and Set_Appserver
		/// aborts the old channel first.
		/// </summary>
		private IAppServerService com;

		/// <summary>
		/// Holds the input of the last ProgramLogin call, which InicializaServer sends again when
		/// it logs back in.
		/// </summary>
		private object g_data_in;

		private object g_data_out;

		/// <summary>
		/// Holds the error text from the login in InicializaServer, which becomes the COMException
		/// message if that login returns 1.
		/// </summary>
		private string g_Txterror;

		/// <summary>
		/// Holds the endpoint from the last Set_Appserver call, so a reconnect targets the same
		/// server and port.
		/// </summary>
		private string g_servidor;

		private string g_puerto;

		/// <summary>
		/// Appended straight after the exception type name when timeouts, and in some methods
		/// connection errors, are reported instead of retried.
		/// </summary>
		string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

		public KNmRfoce()
		{
		}

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, [In][Out] ref object OwnerData)
		{
			// FaultException derives from CommunicationException, so its catch must come first;
			// otherwise server faults would trigger a reconnect and a repeat of the update.
			try
			{
				object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				object result;
				// A null reply becomes DBNull.Value, which COM receives as a Null variant.
				if (obj == null)
				{
					result = DBNull.Value;
				}
				else
				{
					result = obj;
				}
				return result;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// The handler reconnects and logs in again, then makes the same call once more. A
				// failure of that second call is not caught by these handlers and reaches the
				// caller as the raw exception.
				this.InicializaServer();
				object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				object result;
				if (obj == null)
				{
					result = DBNull.Value;
				}
				else
				{
					result = obj;
				}
				return result;
			}
			catch (TimeoutException)
			{
				this.InicializaServer();
				object obj = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
				object result;
				if (obj == null)
				{
					result = DBNull.Value;
				}
				else
				{
					result = obj;
				}
				return result;
			}
			catch (Exception ex2)
			{
				// The type name and message are joined with no separator, for example
				// "System.InvalidCastException" directly followed by its message.
				throw new COMException(ex2.GetType().FullName + ex2.Message);
			}
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, [In][Out] ref object Params, [In][Out] ref object OwnerData)
		{
			// The service call takes a non-null string, so a missing command is sent as empty
			// text.
			if (CommandText == null)
			{
				CommandText = "";
			}
			// A DBNull Params becomes "" and is then wrapped, so the service receives {""}. A
			// scalar such as 5 is sent as {5}.
			if (Params is DBNull)
			{
				Params = "";
			}
			object[] array;
			if (Params is object[])
			{
				array = (object[])Params;
			}
			else
			{
				array = new object[]
				{
					Params
				};
			}
			object result;
			try
			{
				result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
				// After the call, Params is reset to "", so the array updated by the service is
				// not handed back to the caller.
				Params = "";
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
				Params = "";
			}
			catch (TimeoutException)
			{
				this.InicializaServer();
				result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
				Params = "";
			}
			catch (Exception ex2)
			{
				throw new COMException(ex2.GetType().FullName + ex2.Message);
			}
			return result;
		}

		public object AS_DataRequest(string ProviderName, object Data)
		{
			object[] array;
			// Any Data other than DBNull must be an object[]. This cast runs outside the try, so a
			// non-array value raises InvalidCastException directly rather than COMException.
			if (!(Data is DBNull))
			{
				array = (object[])Data;
			}
			else
			{
				array = new object[]
				{
					""
				};
			}
			object result;
			try
			{
				result = this.com.AS_DataRequest(ProviderName, array);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				result = this.com.AS_DataRequest(ProviderName, array);
			}
			catch (TimeoutException ex2)
			{
				// Timeouts are not retried here and are reported with the inactivity message.
				throw new COMException(ex2.GetType().FullName + this.Message);
			}
			catch (Exception ex3)
			{
				throw new COMException(ex3.GetType().FullName + ex3.Message);
			}
			return result;
		}

		public object AS_GetProviderNames()
		{
			object result;
			try
			{
				// Connection errors lead to one reconnect and a repeat, but timeouts do not.
				result = this.com.AS_GetProviderNames();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				result = this.com.AS_GetProviderNames();
			}
			catch (TimeoutException ex2)
			{
				throw new COMException(ex2.GetType().FullName + this.Message);
			}
			catch (Exception ex3)
			{
				throw new COMException(ex3.GetType().FullName + ex3.Message);
			}
			return result;
		}

		public object AS_GetParams(string ProviderName, [In][Out] ref object OwnerData)
		{
			object result;
			try
			{
				// OwnerData is passed by ref, so the retry sends whatever value the first attempt
				// left in it.
				result = this.com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				result = this.com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException ex2)
			{
				throw new COMException(ex2.GetType().FullName + this.Message);
			}
			catch (Exception ex3)
			{
				throw new COMException(ex3.GetType().FullName + ex3.Message);
			}
			return result;
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, [In][Out] ref object OwnerData)
		{
			object result;
			try
			{
				// Row and RequestType are forwarded unchanged; only OwnerData comes back from the
				// service.
				result = this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				this.InicializaServer();
				result = this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException ex2)
			{
				throw new COMException(ex2.GetType().FullName + this.Message);
			}
			catch (Exception ex3)
			{
				throw new COMException(ex3.GetType().FullName + ex3.Message);
			}
			return result;
		}

		public void AS_Execute(string ProviderName, string CommandText, [In][Out] ref object Params, [In][Out] ref object OwnerData)
		{
			try
			{
				// Nothing is retried here. A connection error's message is passed on without the
				// type name.
				this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + this.Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + ex4.Message);
			}
		}

		public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
			int result;
			try
			{
				// The input is stored before the call, so even a failed login is what later
				// reconnects send again.
				this.g_data_in = p_data_in;
				object[] array;
				// p_data_in must be an object[]. Otherwise the last handler turns the cast failure
				// into a COMException that carries only the message.
				result = this.com.ProgramLogin((object[])p_data_in, out array, out p_txtError);
				p_data_out = array;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				// Connection failures during login do not throw. The method returns 1, a failed
				// login, with the message in p_txtError, which is also what InicializaServer sees.
				p_data_out = 0;
				p_txtError = ex2.Message;
				result = 1;
			}
			catch (TimeoutException ex3)
			{
				// A timeout is reported like a connection failure: the result is 1 and p_data_out
				// is the integer 0 instead of an array.
				p_data_out = 0;
				p_txtError = ex3.Message;
				result = 1;
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.Message);
			}
			return result;
		}

		public int Generic(object pDataIN, out object pDataOUT)
		{
			object[] arrDataIN;
			// A DBNull input is sent as the one-element array {""}.
			if (pDataIN is DBNull)
			{
				arrDataIN = new object[]
				{
					""
				};
			}
			else
			{
				arrDataIN = (object[])pDataIN;
			}
			int result;
			try
			{
				object[] array;
				// Connection errors and timeouts are not retried here. Both are reported with the
				// inactivity message.
				result = this.com.Generic(arrDataIN, out array);
				pDataOUT = array;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + this.Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + this.Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + ex4.Message);
			}
			return result;
		}

		/// <summary>
		/// Requires Set_Appserver and ProgramLogin to have run, because it reuses their stored
		/// endpoint and login input.
		/// </summary>
		private void InicializaServer()
		{
			this.Set_Appserver(this.g_servidor, this.g_puerto);
			// This goes through the public ProgramLogin, so a connection failure here returns 1
			// rather than throwing and is raised below with its message.
			int num = this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror);
			// Only 1 counts as a failed login here; any other return code lets the caller go on to
			// repeat its call.
			if (num == 1)
			{
				throw new COMException(this.g_Txterror);
			}
		}

		public DateTime BuscarFechaServidor()
		{
			DateTime result;
			try
			{
				// From here on, messages separate the type name from the text with two spaces.
				result = this.com.BuscarFechaServidor();
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + "  " + this.Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + "  " + this.Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
			}
			return result;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			try
			{
				this.com.ActualizarSalidas(pStCodProg);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + "  " + this.Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + "  " + this.Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
			}
		}

		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			try
			{
				object[] array;
				// pArrPrograma must be an object[]. A cast failure is reported through the last
				// handler as a COMException.
				this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out array);
				pDataOUT = array;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + "  " + this.Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + "  " + this.Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
			}
		}

		public int GenerarRMT(object pDataIN)
		{
			int result;
			try
			{
				// The service's integer result is returned unchanged.
				result = this.com.GenerarRMT((object[])pDataIN);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + "  " + this.Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + "  " + this.Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
			}
			return result;
		}

		public void AsignaEmpresa(object pDataIN)
		{
			try
			{
				// pDataIN must be an object[], as with GenerarRMT.
				this.com.AsignaEmpresa((object[])pDataIN);
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException ex2)
			{
				throw new COMException(ex2.GetType().FullName + "  " + this.Message);
			}
			catch (TimeoutException ex3)
			{
				throw new COMException(ex3.GetType().FullName + "  " + this.Message);
			}
			catch (Exception ex4)
			{
				throw new COMException(ex4.GetType().FullName + "  " + ex4.Message);
			}
		}

		public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			int result;
			try
			{
				object[] array;
				result = this.com.EjecutarSQL((object[])pDataIN, out array, out pStError);
				pDataOUT = array;
			}
			catch (FaultException ex)
			{
				throw new COMException(ex.Message);
			}
			catch (CommunicationException)
			{
				// Connection errors and timeouts both reconnect and repeat the call once, casting
				// pDataIN again. A second failure is not caught here.
				this.InicializaServer();
				object[] array;
				result = this.com.EjecutarSQL((object[])pDataIN, out array, out pStError);
				pDataOUT = array;
			}
			catch (TimeoutException)
			{
				this.InicializaServer();
				object[] array;
				result = this.com.EjecutarSQL((object[])pDataIN, out array, out pStError);
				pDataOUT = array;
			}
			catch (Exception ex2)
			{
				throw new COMException(ex2.GetType().FullName + "  " + ex2.Message);
			}
			return result;
		}

		public void Set_Appserver(string servidor, string puerto)
		{
			this.g_servidor = servidor;
			this.g_puerto = puerto;
			// The endpoint values are kept so InicializaServer can rebuild the same channel later.
			// The old channel is aborted, not closed, as a dropped one can't be closed.
			if (this.com != null)
			{
				((IClientChannel)this.com).Abort();
			}
			// The new channel replaces the old one. Dispose and Set_Appserver cast it to
			// IClientChannel to manage its state.
			this.com = new ServiceWrapper<IAppServerService>(servidor, puerto).Channel;
		}

		private void OnChannelFaulted(object sender, EventArgs e)
		{
		}

		public void Dispose()
		{
			if (this.com != null)
			{
				// Calling Close on a faulted channel throws, so a faulted channel is aborted and
				// any other channel is closed.
				if (((IClientChannel)this.com).State == CommunicationState.Faulted)
				{
					((IClientChannel)this.com).Abort();
					return;
				}
				((IClientChannel)this.com).Close();
			}
		}
	}
}
