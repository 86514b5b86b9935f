/*
 * Defines the COM-visible contract for the connection setup, login, generic, server date, program
 * path, RMT, company and SQL calls. Arguments are typed as object so COM clients can pass
 * variants, which the implementing class casts to arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRfoceBD
{
	[Guid("688F811E-4885-447D-A52A-F242540C3206")]
	[ComVisible(true)]
	public interface IKNmRfoce
	{
		/// <summary>
		/// Must run before any other member, because it creates the channel that every other call
		/// uses.
		/// </summary>
		void Set_Appserver(string servidor, string puerto);

		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

		int Generic(object pDataIN, out object pDataOUT);

		DateTime BuscarFechaServidor();

		void ActualizarSalidas(string pStCodProg);

		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

		int GenerarRMT(object pDataIN);

		void AsignaEmpresa(object pDataIN);

		int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}
}
