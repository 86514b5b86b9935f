// Stand-in for the MIDAS type library's IAppServer, the data-access COM interface of the desktop
// client. It declares only the members that KNmRfoce implements.
using System.Runtime.InteropServices;

namespace Midas
{
	[ComVisible(true)]
	public interface IAppServer
	{
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, [In][Out] ref object OwnerData);

		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, [In][Out] ref object Params, [In][Out] ref object OwnerData);

		object AS_DataRequest(string ProviderName, object Data);

		object AS_GetProviderNames();

		object AS_GetParams(string ProviderName, [In][Out] ref object OwnerData);

		object AS_RowRequest(string ProviderName, object Row, int RequestType, [In][Out] ref object OwnerData);

		void AS_Execute(string ProviderName, string CommandText, [In][Out] ref object Params, [In][Out] ref object OwnerData);
	}
}
