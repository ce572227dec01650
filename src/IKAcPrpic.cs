/*
 * Declares the COM-visible contract for the bridge class. It covers pointing the bridge at a
 * server and port, logging in, and sending data calls whose object arguments the class converts to
 * arrays before they reach the service.
 */
using System;
using System.Runtime.InteropServices;

namespace KAcPrpicBD
{
    [ComVisible(true)]
    [Guid("A1ECAE4F-C764-48F9-82A1-6E73B0FDF15A")]
    public interface IKAcPrpic
    {
        void Set_Appserver(string servidor, string puerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua,
                                    string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
