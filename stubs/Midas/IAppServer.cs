// Stand-in for the record interface of the legacy client's MIDAS type library, which no
// registry serves: only the seven members that KAcPrpic implements, in its signatures.
using System;

namespace Midas
{
    public interface IAppServer
    {
        object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData);
        object AS_DataRequest(String ProviderName, Object Data);
        object AS_GetProviderNames();
        object AS_GetParams(String ProviderName, ref object OwnerData);
        object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref object OwnerData);
        void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData);
    }
}
