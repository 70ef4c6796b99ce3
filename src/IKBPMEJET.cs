/*
 * Declares the COM contract, under a fixed interface GUID, that KBpMejet implements: choosing the
 * app server, logging in, and service calls whose array data crosses COM as plain object variants,
 * with outputs returned through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpMejetBD
{
    [ComVisible(true)]
    [Guid("F95EF972-7AAA-48D8-ABA1-19F011D8A2E9")]
    public interface IKBpMejet
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
      
    }
}
