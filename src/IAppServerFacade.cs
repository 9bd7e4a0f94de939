/*
 * Declares the COM-visible operations that KNmHejec exposes to callers. Each one mirrors an
 * operation of the WCF contract, but takes plain object and string arguments in place of object
 * arrays so that COM clients can pass variants.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmHejecBD
{
    [Guid("C42B4993-7F25-4284-A814-780BFBB490B8"), ComVisible(true)]
    public interface IAppServerFacade
    {
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);

        Int32 GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError);
    }
}
