/*
 * Exposes a COM object whose calls are each forwarded to a WCF service channel held in com,
 * turning COM variants into the arrays the service contract takes and turning service errors into
 * COMException. Set_Appserver must run first to build the channel and store its two settings.
 * ProgramLogin then records its input so the session can be rebuilt. On a CommunicationException,
 * some calls let InicializaServer rebuild the channel from the stored settings, replay the stored
 * login and repeat the call once. Other failures, and timeouts on most calls, reach the COM caller
 * as COMException text.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using Midas;

namespace KBpMejetBD
{
    /// <summary>
    /// AutoDual also exposes the class's own members through a dual interface, and the ProgId lets
    /// late-bound COM clients create the object by name.
    /// </summary>
    [ComVisible(true)]//Le aegura la visibilidad de la clase al server
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("4D9FB36D-5E2A-4B7D-8E23-B00E9F3F279E"), ProgId("KBpMejetBD.KBpMejet")]
    public class KBpMejet : IKBpMejet, IAppServer, IDisposable
    {
        #region <<<<<<<<<<<<<<<<<<<<< V a r i a b l e s >>>>>>>>>>>>>>>>>>>>>
        /// <summary>
        /// Variable Objeto con referencia a la ruta del servicio.
        /// </summary>
        private KBpMejetBD.ServiceReference.IKBpMejetWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call; InicializaServer sends it again after the channel
        /// is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; a boxed int here means the replay ended in a
        /// communication failure or timeout, since ProgramLogin then sets 0.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login, used as the COMException message when the replay
        /// fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// This field and the next hold the two Set_Appserver arguments, so InicializaServer can
        /// build an equal channel again.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Appended to the exception type name on timeouts and some communication failures, e.g.
        /// "System.TimeoutException" followed directly by this text in the IAppServer methods, and
        /// after two spaces in the IKBpMejet ones.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion
        #region <<<<<<<<<<<<<<<<<<<<< P u b l i c   M e t h o d s  >>>>>>>>>>>>>>>>>>>>>
        #region "IAppServer"

        /// <summary>
        /// Sends a change set to the named provider; ErrorCount and OwnerData are filled by the
        /// service.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var traer = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, so the COM caller receives a Null
                // variant instead of Empty.
                return traer == null ? System.DBNull.Value : traer;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                // FaultException derives from CommunicationException, so this catch has to stay
                // ahead of the next one; otherwise a fault reported by the service would trigger a
                // reconnect and a second submission.
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // If the reconnect or the login replay throws, the delta is not sent again. The
                // repeated call sits outside any try, so an exception from it reaches the caller
                // unconverted.
                InicializaServer();
                var traer = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); 
                return traer == null ? System.DBNull.Value : traer;
            }

            catch (System.TimeoutException TimeoutException)
            {
                // The server may have applied the delta already: it is not sent again.
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                
                // Any other exception, including NullReferenceException when Set_Appserver never
                // ran and com is null, becomes a COMException whose text is the type name followed
                // directly by the message.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
                
            }
        }

        /// <summary>
        /// Normalizes the COM arguments to what the contract takes: CommandText is never null and
        /// Params always travels as an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is System.DBNull)
            {
                // A Null variant becomes an empty string, which the next step wraps, so DBNull
                // reaches the service as { "" }.
                Params = "";
            }

            object[] ArrParams;
            if (Params is object[])
            {
                ArrParams = ((object[])Params);
            }
            else
            {
                // A scalar is wrapped in a one-element array, e.g. Params = 7 is sent as { 7 }; a
                // null Params is sent as { null }.
                ArrParams = new object[] { Params };
            }

            try
            {
                var traer = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                // Params comes back to the caller as an empty string; the array the service
                // returns through ArrParams is not copied out.
                Params = "";
                return traer;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the read once, with the same ArrParams variable as the
                // first attempt.
                InicializaServer();
                var traer = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                Params = "";
                return traer;
            }

            catch (System.TimeoutException)
            {
                // Unlike the other methods, a timeout here takes the same path as a communication
                // failure: the channel is rebuilt, the login replayed and the read repeated.
                InicializaServer();
                var traer = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                Params = "";
                return traer;
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// Passes Data to the service as an array; a Null variant is sent as { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] ArrData;
            if (!(Data is System.DBNull))
            {
                // The cast runs before the try block, so Data that is neither DBNull nor an object
                // array raises InvalidCastException without conversion to COMException.
                ArrData = (object[])Data;
            }
            else
            {
                ArrData = new object[] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, ArrData);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and sends the request once more; a timeout is not repeated and ends
                // with the session text instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ArrData);

            }
            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + Message);
                 
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// Returns the provider names exactly as the service sends them, reconnecting and asking
        /// once more on a communication failure.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + Message);
                 
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// OwnerData travels by reference both ways, under the same reconnect-once rule as the
        /// other read calls.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + Message);
                 
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// Row and OwnerData are forwarded unchanged; unlike the array arguments of other calls,
        /// Row gets no DBNull or array conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + Message);
                 
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }

        /// <summary>
        /// Runs a command on the provider, with Params and OwnerData passed by reference to and
        /// from the service.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationException)
            {
                // A communication failure is not retried here, and the COMException carries only
                // the exception's own message, without type name or session text.
                throw new System.Runtime.InteropServices.COMException(CommunicationException.Message);
                
            }
            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + Message);
                 
            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }

        #endregion

        #region "IKBpMejet"

        /// <summary>
        /// On success this returns the service result; a value of 1, or a communication failure,
        /// is treated as a login failure by InicializaServer.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call so InicializaServer can replay the same login later, even
                // when this attempt fails.
                g_data_in = p_data_in;
                object[] data_out;
                // p_data_in must hold an object array; any other value fails the cast inside the
                // try and ends in the general catch below.
                int resp = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return resp;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationException)
            {
                // Communication failures and timeouts do not throw here: the caller gets return
                // value 0, the integer 0 as output and the exception text, and has to inspect
                // these instead of catching an exception.
                p_data_out = 0;
                p_txtError = CommunicationException.Message;
                return 0;
            }
            catch (System.TimeoutException TimeoutException)
            {
                p_data_out = 0;
                p_txtError = TimeoutException.Message;
                return 0;

            }
            catch (System.Exception e)
            {
                // Unlike most other methods, the COMException text here is the message alone,
                // without the type name.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// Forwards an array to the service's Generic operation and returns its integer result,
        /// with the service's output array in pDataOUT.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _pDataIN;
            if (pDataIN is System.DBNull)
            {
                // A Null variant is sent as { "" }; any other non-array value fails the cast in
                // the else branch, outside the try, and surfaces as InvalidCastException.
                _pDataIN = new object[] { "" };
            }
            else
            {
                _pDataIN = (object[])pDataIN;
            }

            try
            {
                object[] ArrData;
                int resp = com.Generic(_pDataIN, out ArrData);
                pDataOUT = ArrData;
                return resp;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationException)
            {
                // No reconnect here: a communication failure is reported as the type name followed
                // by the session text.
                throw new System.Runtime.InteropServices.COMException(CommunicationException.GetType().FullName + Message);

            }
            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime without any reconnect; every failure other than a service
        /// fault becomes a COMException of type name, two spaces, then the text.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationException)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationException.GetType().FullName + "  " + Message);

            }

            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + "  " + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends a program code to the service; failures are mapped exactly as in
        /// BuscarFechaServidor, with no reconnect.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationException)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationException.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + "  " + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array, since the cast sits inside the try and a mismatch
        /// ends as COMException; the service's output array is handed back as pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _pDataOut;

                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOut);
                pDataOUT = _pDataOut;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationException)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationException.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + "  " + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result for an object array input, with no reconnect on
        /// failure.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationException)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationException.GetType().FullName +"  "+ Message);

            }
            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + "  " + Message);

            }

            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends an object array to the service and returns nothing; failures map as in the other
        /// calls that do not reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException CommunicationException)
            {
                throw new System.Runtime.InteropServices.COMException(CommunicationException.GetType().FullName + "  " + Message);

            }
            catch (System.TimeoutException TimeoutException)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + "  " + Message);

            }
            catch (System.Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result together with its output array and error text; only
        /// a communication failure triggers a reconnect and one repeat.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] _pDataOut;
                int resp = com.EjecutarSQL((object[])pDataIN, out _pDataOut, out pStError);
                pDataOUT = _pDataOut;
              
                return resp;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new System.Runtime.InteropServices.COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // If the replayed login fails, InicializaServer throws and the statement is not
                // sent again; an exception from the repeated call below is not converted.
                InicializaServer();

                object[] _pDataOut;
                int resp = com.EjecutarSQL((object[])pDataIN, out _pDataOut, out pStError);
                pDataOUT = _pDataOut;
               
                return resp;

            }
            catch (System.TimeoutException TimeoutException)
            {
                // The server may have run the statement already: it is not run again.
                throw new System.Runtime.InteropServices.COMException(TimeoutException.GetType().FullName + "  " + Message);

            }
            catch (System.Exception e)
            {

                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message); 
               
            }
        }

        #endregion

        /// <summary>
        /// Inicializa en la variable com para retornar el servidor.
        /// </summary>
        private void InicializaServer()
        {
            // Builds a new channel from the values last given to Set_Appserver, which stores them
            // again unchanged.
            Set_Appserver(g_valueA, g_valueB); //Inicializa asume valores.
            // A fresh channel starts a new session, so the login has to be replayed before the
            // failed call is repeated. A login lost to a communication failure leaves the integer 0
            // in g_data_out and fails the same way.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                // The caller's pending call is abandoned, and this COMException carries the
                // replayed login's error text.
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }

        }

        /// <summary>
        /// Busca el la ruta del servidor
        /// </summary>
        /// <param name="valueA">Cualquier texto.</param>
        /// <param name="valueB">Nombre del servidor del appserver.</param>
        public void Set_Appserver(string valueA, string valueB)
        {

            // Stored so InicializaServer can rebuild the channel later with the same arguments.
            g_valueA = valueA;
            g_valueB = valueB;
          
            // valueB is described as the app-server name. The wrapper receives both values
            // unchanged. The previous channel, if any, is released first.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Every later call goes through this channel until the next Set_Appserver or reconnect
            // replaces it.
            com = new ServiceWrapper<KBpMejetBD.ServiceReference.IKBpMejetWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Cierra el cliente
        /// </summary>
        public void Dispose()
        {
            // There is nothing to release when Set_Appserver never ran.
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
                // any other state gets an orderly Close.
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion

    }//class
}
