/*
 * Exposes a WCF service bridge to COM. Each public method adapts its COM arguments, in several
 * cases turning DBNull or a single value into the object[] the channel contract expects, then
 * forwards the call and turns service exceptions into COMException. Set_Appserver must run first:
 * it creates the channel and records the server and port. ProgramLogin records the login input.
 * When a method in the retrying group hits a communication failure, InicializaServer rebuilds the
 * channel from those stored values, replays the login and repeats the call once. Dispose releases
 * the channel, closing it or aborting it depending on its state.
 */
namespace KAcPrpicBD
{
    using System;
    using System.ServiceModel;
    using System.Runtime.InteropServices;
    using KAcPrpicBD.ServiceReference;

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("7C4CEE3B-58F7-439A-AB18-F5AB02690993")]
    [ProgId("KAcPrpicBD.KAcPrpic")]
    public class KAcPrpic : IKAcPrpic, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Current channel to the service, replaced by each Set_Appserver call and null until the
        /// first one, so a service call made earlier fails with a NullReferenceException that the
        /// catch-all clauses report as a COMException.
        /// </summary>
        private IBridgeServiceContract com;
        /// <summary>
        /// Input of the latest ProgramLogin call, kept so InicializaServer can log in again on a
        /// rebuilt channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the replayed login, read only by InicializaServer; a caller's own login
        /// results go back through its out parameters instead.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login, used as the message of the COMException that
        /// InicializaServer raises when that login fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Last server and port given to Set_Appserver, from which InicializaServer rebuilds the
        /// channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Appended after the exception type name when a timeout, and in several methods a
        /// communication failure, is reported to the COM caller.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves the channel unset, so a COM client that creates the object must call
        /// Set_Appserver before any service call.
        /// </summary>
        public KAcPrpic()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the last Set_Appserver values and replays the last login. A
        /// failed login is raised as a COMException carrying its error text. It
        /// needs Set_Appserver and ProgramLogin to have run first, or it reconnects with null
        /// values.
        /// </summary>
        private void InicializaServer()
        {
            // The contract requires a session, so the fresh channel built here starts without the
            // earlier login, which is why the login is replayed right after.
            Set_Appserver(g_servidor, g_puerto);
            // A communication failure or timeout during this login returns 0 with the output set to
            // 0 rather than the service's array, and is raised as well.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }
        #region IKAcPrpic Members
        /// <summary>
        /// The two values are kept so a reconnect can reach the same server. The previous channel is
        /// aborted, which releases its connection.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // Abort is used rather than Close because the old channel may be faulted, and Close on
            // a faulted channel throws.
            if (com != null)
                ((System.ServiceModel.IClientChannel)com).Abort();
            // Only the wrapper's Channel is kept; every later call goes through this proxy until
            // the next Set_Appserver replaces it.
            com = new KactusDiscovery.ServiceWrapper<IBridgeServiceContract>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Retries once after a communication failure. A timeout is not retried, as the service may
        /// already have applied the delta. A second failure inside the catch is not caught again and
        /// leaves as the raw exception.
        /// </summary>
        public object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its clause must stay before
            // the communication clause; if the order were swapped, a service-side error would
            // trigger a reconnect and a second apply.
            try
            {
                var RS = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is handed back as DBNull.Value, which COM interop marshals as a
                // null variant rather than a null reference.
                if (RS != null)
                    return RS;
                else
                    return DBNull.Value;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // If the replayed login fails, InicializaServer throws a COMException from inside
                // this handler, and it leaves the method without the delta being resent.
                InicializaServer();
                var RS = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (RS != null)
                    return RS;
                else
                    return DBNull.Value;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // Params always reaches the service as an object[]. For example, DBNull becomes {""},
            // the value 5 becomes {5}, and an existing array is passed as it is.
            if (Params is DBNull)
                Params = "";
            object[] arraydatain;
            if (Params is object[])
                arraydatain = (object[])Params;
            else
            {
                arraydatain = new object[1];
                arraydatain[0] = Params;
            }
            try
            {
                var oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arraydatain, ref OwnerData);
                // The caller's Params is replaced with an empty string after the call, so whatever
                // the service wrote back into arraydatain is not returned to COM.
                Params = "";
                return oResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                var oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arraydatain, ref OwnerData);
                Params = "";
                return oResult;
            }
            catch (System.TimeoutException ex)
            {
                // Unlike the other retrying methods, a timeout here also reconnects and repeats
                // the read; an exception from that repeat is not wrapped.
                InicializaServer();
                var oResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arraydatain, ref OwnerData);
                Params = "";
                return oResult;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_DataRequest(String ProviderName, Object Data)
        {

            object[] arraydatain;
            // This cast runs before the try, so a Data that is not an array raises
            // InvalidCastException unwrapped, while a null Data casts to a null array and is sent
            // as null.
            if (!(Data is DBNull))
                arraydatain = (object[])Data;
            else
            {
                // DBNull, a COM null variant, is sent as the one-element array {""}.
                arraydatain = new object[1];
                arraydatain[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arraydatain);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arraydatain);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // AS_DataRequest, AS_GetProviderNames, AS_GetParams and AS_RowRequest share one
                // pattern: a single reconnect with login replay, then one retry whose own failure
                // is not caught.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // AS_Execute does not reconnect; a communication failure is raised at once with
                // its own message, so the command is sent at most once per call.
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion IKAcPrpic Members
        /// <summary>
        /// Returns the service result code; InicializaServer treats 1, and a communication failure,
        /// as failure. The input must be object[]. It is stored before the call so a failed login is
        /// still what gets replayed on the next reconnect.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // An input that is not an array fails this cast and is reported through the
                // catch-all as a COMException with the cast error's message.
                object[] arraydatain = (object[])(p_data_in);
                object[] pDataOUT;
                var oResult = com.ProgramLogin(arraydatain, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return oResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures and timeouts are returned rather than thrown: code 0, the
                // exception message as error text, and a boxed 0 in place of the output array,
                // which lets a caller tell them apart from a real service answer.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT )
        {
            object[] arraydatain;
            // Any input other than DBNull is cast before the try, so a non-array escapes as
            // InvalidCastException and null is sent as a null array.
            if (pDataIN is DBNull){
                arraydatain = new object[1];
                arraydatain[0] = "";
            }
            else
                arraydatain = (object[])(pDataIN);
            try
            {
                object[] pArrOUT;
                int oResult = com.Generic(arraydatain, out pArrOUT);
                pDataOUT = pArrOUT;
                return oResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic and the five methods after it, up to AsignaEmpresa, never reconnect;
                // communication failures and timeouts both surface as the type name followed by
                // Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The message here is the type name, two spaces, then Message. For example, a
                // dropped connection reads "System.ServiceModel.CommunicationException" followed
                // by two spaces and the inactivity text.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array argument is reported as a
                // COMException whose text begins with the InvalidCastException type name.
                object[] arraydatain = (object[])(pArrPrograma);

                object[] pArrOUT;
                com.BuscarPathProgramaArreglo(arraydatain, pStParams, pStTipUsua, pStCodUsua, out  pArrOUT);
                pDataOUT = pArrOUT;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // As in BuscarPathProgramaArreglo, a non-array input surfaces as a COMException
                // naming the cast error type.
                object[] arraydatain = (object[])(pDataIN);
                int oResult = com.GenerarRMT(arraydatain);
                return oResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // A non-array input fails here and, through the catch-all, becomes a COMException
                // naming the cast error.
                object[] arraydatain = (object[])(pDataIN);
                com.AsignaEmpresa(arraydatain);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                 throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after a communication failure, so the SQL may run twice if the first request
        /// reached the server. A timeout is not retried, as the service may already have run it.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] arraydatain;
            object[] pArrOUT;
            try
            {
                arraydatain = (object[])(pDataIN);
                int oResult = com.EjecutarSQL(arraydatain, out pArrOUT, out pStError);
                pDataOUT = pArrOUT;
                return oResult;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The stored login is replayed first; if it fails, the COMException from
                // InicializaServer ends the call and the SQL is not resent.
                InicializaServer();
                // The input is cast again because the variable assigned inside the try is not
                // definitely assigned within the catch block.
                arraydatain = (object[])(pDataIN);
                int Result = com.EjecutarSQL(arraydatain, out pArrOUT, out pStError);
                pDataOUT = pArrOUT;
                return Result;
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            // Before Set_Appserver has created a channel there is nothing to release.
            if (com != null)
            {
                var channel = (System.ServiceModel.IClientChannel)com;
                // A faulted channel must be aborted because Close would throw on it; otherwise
                // Close performs an orderly shutdown of the session.
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
        #endregion
    }
}
