/*
 * Relays calls from COM clients to a session-based WCF service through the single channel held in
 * com. On the way it turns COM variants into the object arrays the contract expects, and turns
 * service faults and transport failures into COMExceptions. Set_Appserver must run first to build
 * the channel, then ProgramLogin, whose input is kept so that a reconnect can sign in again. On a
 * lost connection, AS_GetRecords, AS_DataRequest, AS_GetProviderNames, AS_GetParams and
 * AS_RowRequest call InicializaServer and retry once. Of these, only AS_GetRecords also retries
 * after a timeout. AS_ApplyUpdates and EjecutarSQL reconnect without resending, ProgramLogin
 * returns 0, and every other operation just reports the failure.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmHejecBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("AF3B63A4-8046-4AA9-82B4-F0DBB179A510"), ProgId("KNmHejecBD.KNmHejec")]
    public class KNmHejec : IAppServerFacade, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced on every Set_Appserver call, which aborts the earlier channel.
        /// </summary>
        ServiceReference.IKNmHejecWCF com;
        /// <summary>
        /// Inactivity notice appended to the exception type name on a timeout or lost connection.
        /// Methods up to Generic join the two with no separator, for example the type name
        /// immediately followed by the notice; later methods put two spaces between them.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Last login input given to ProgramLogin, which InicializaServer sends again; it is null
        /// until the first login.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output of the reconnect login; a boxed int here means that login met a communication
        /// error or timeout instead of returning an array.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from the reconnect login, used as the COMException message when that login
        /// fails.
        /// </summary>
        String g_Txterror;
        /// <summary>
        /// Connection arguments from the last Set_Appserver call, reused by InicializaServer to
        /// build a replacement channel.
        /// </summary>
        String g_valueA;
        String g_valueB;

        public KNmHejec()
        {

        }

        /// <summary>
        /// On a communication error or timeout it reconnects but does not send the Delta again, as
        /// the server may already have applied it; the caller gets the inactivity message.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object arrData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (arrData == null) { return DBNull.Value; } else { return arrData; }
            }
            catch (FaultException fex)
            {
                // A service fault passes on only its message, without the type name, and causes no
                // reconnect.
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException exo)
            {
                InicializaServer();
                throw new COMException(exo.GetType().FullName + Message);
            }
            catch (System.TimeoutException exT)
            {
                InicializaServer();
                throw new COMException(exT.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalises COM variants before the call: a null command text becomes empty, and a
            // DBNull Params becomes an empty string, which the next step wraps as [""].
            if (CommandText == null) { CommandText = ""; }
            if (Params is System.DBNull) { Params = ""; }
        
            object[] Pars;
            // The contract takes object[], so a single non-array value is wrapped; Params = 5 is
            // sent as [5], and an existing array is sent as it is.
            if (Params is object[])
            {
                Pars = (object[])Params;
            }
            else
            {
                Pars = new object[1];
                Pars[0] = Params;                  
            }

            object arrData;
            try
            {
                arrData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Pars, ref OwnerData);
                // Params is reset to an empty string on the way back to the COM caller, so any
                // array the service wrote into Pars is not returned.
                Params = "";
                return arrData;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Retries once on the new channel with the same normalised arguments; because it
                // runs inside a catch block, a failure here is thrown as it is, not wrapped in a
                // COMException.
                arrData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Pars, ref OwnerData);
                Params = "";
                return arrData;
            }
            catch (System.TimeoutException)
            {
                // A timeout is handled like a lost connection: reconnect, then resend once.
                InicializaServer();
                arrData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Pars, ref OwnerData);
                Params = "";
                return arrData;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Declared outside the try so that the communication-error handler can resend the same
            // array.
            object[] Pars = null;
            try
            {
                // DBNull becomes [""]; any other value must be an object[], otherwise the cast
                // fails and the last handler returns a COMException naming InvalidCastException.
                if (!(Data is System.DBNull))
                {
                    Pars = (object[])Data;
                }
                else
                {
                    Pars = new object[1];
                    Pars[0] = "";                
                }

                object arrData = com.AS_DataRequest(ProviderName, Pars);
                return arrData;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Single resend on the rebuilt channel; if it fails again, that exception leaves
                // unwrapped.
                object arrData = com.AS_DataRequest(ProviderName, Pars);
                return arrData;
            }
            catch (System.TimeoutException exT)
            {
                // No reconnect after a timeout here, so the next call still uses the current
                // channel.
                throw new COMException(exT.GetType().FullName + Message);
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
                object arrData = com.AS_GetProviderNames();
                return arrData;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // One retry after the reconnect; a second failure is not caught by the handlers
                // below.
                object arrData = com.AS_GetProviderNames();
                return arrData;
            }
            catch (System.TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                object arrData = com.AS_GetParams(ProviderName, ref OwnerData);
                return arrData;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // OwnerData is resent by reference on the retry, so the service's changes reach
                // the COM caller only from the call that succeeds.
                object arrData = com.AS_GetParams(ProviderName, ref OwnerData);
                return arrData;
            }
            catch (System.TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                object arrData = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                return arrData;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Row and RequestType are forwarded unchanged on the repeated request.
                object arrData = com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                return arrData;
            }
            catch (System.TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch(FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException exo)
            {
                // A lost connection passes on only its message, with neither type name nor
                // inactivity notice, and no reconnect.
                throw new COMException(exo.Message);
            }
            catch (System.TimeoutException ext)
            {
                throw new COMException(ext.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so that InicializaServer can repeat this exact login
                // after a reconnect.
                g_data_in = p_data_in;
                // A non-array input makes this cast throw; the last handler reports it with the
                // message only.
                object[] dataIN = (object[])p_data_in;
                object[] dataOUT;

                int res = com.ProgramLogin(dataIN, out dataOUT, out p_txtError);
                p_data_out = dataOUT;
                return res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException ExCom)
            {
                // Transport failures do not throw: a COM caller sees result 0 with the exception
                // text in p_txtError.
                p_data_out = 0;
                p_txtError = ExCom.Message;
                return 0;
            }
            catch (System.TimeoutException ExTo)
            {
                p_data_out = 0;
                p_txtError = ExTo.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel and signs in again with the saved login input. A login result of 1
        /// is turned into a COMException holding the server's error text, and so is a login that
        /// could not reach the server, which ProgramLogin answers with 0 and p_data_out set to the
        /// number 0. The retry that follows then runs on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            // Reuses the saved connection arguments, which also aborts the current channel before
            // the new one is created.
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved before the channel is built so that InicializaServer reconnects with the same
            // arguments.
            g_valueA = valueA;
            g_valueB = valueB;
            // Abort drops the old session at once, whatever its state, whereas Close on a faulted
            // channel would throw.
            if (com != null) { ((IClientChannel)com).Abort(); }
            // The new channel has no login yet; InicializaServer signs in on it immediately
            // afterwards.
            com = new ServiceWrapper<ServiceReference.IKNmHejecWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {  
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIN;
            // DBNull becomes [""]. Any other input is cast outside the try, so a non-array input
            // throws InvalidCastException straight to the caller without COMException wrapping.
            if (pDataIN is System.DBNull)
            {
                dataIN = new object[1];
                dataIN[0] = "";
            }
            else
            {
                dataIN = (object[])pDataIN; 
            }
            
            try
            {
                 object[] dataOUT;
                int res = com.Generic(dataIN, out dataOUT);
                pDataOUT = dataOUT;

                return res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException exo)
            {
                // A lost connection is only reported; com is left unchanged, so the next call uses
                // the same channel.
                throw new COMException(exo.GetType().FullName + Message);
            }
            catch (System.TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + Message);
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
                DateTime res = com.BuscarFechaServidor();
                return res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException exo)
            {
                // From this method on, the type name and the text are separated by two spaces.
                throw new COMException(exo.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + "  " + Message);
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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException exo)
            {
                throw new COMException(exo.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Cast inside the try, so a non-array input comes back as a COMException naming
                // InvalidCastException.
                object[] DataIN = (object[])pArrPrograma;
                object[] DataOUT;
                com.BuscarPathProgramaArreglo(DataIN, pStParams, pStTipUsua, pStCodUsua, out DataOUT);
                // The array filled by the service is handed back through the out argument as it
                // is.
                pDataOUT = DataOUT;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException exo)
            {
                throw new COMException(exo.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + "  " + Message);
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
                // Same rule as above: the input must be an object[], or the cast failure returns
                // as a COMException.
                object[] DataIN = (object[])pDataIN;
                int res = com.GenerarRMT(DataIN);
                return res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException exo)
            {
                throw new COMException(exo.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + "  " + Message);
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
                // Non-array input is reported through the last handler, not sent to the service.
                object[] DataIN = (object[])pDataIN;
                com.AsignaEmpresa(DataIN);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException exo)
            {
                throw new COMException(exo.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException exT)
            {
                throw new COMException(exT.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out String pStError)
        {
            try
            {
                // The cast happens before the service call, so a wrong input type never reaches
                // the server.
                object[] DataIN = (object[])pDataIN;
                object[] DataOUT;

                int res = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;

                return res;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException exo)
            {
                // The statement is not run again after the reconnect, as the server may already
                // have run it.
                InicializaServer();
                throw new COMException(exo.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException exT)
            {
                // If the reconnect itself fails, its COMException carrying the login error text is
                // thrown instead of the inactivity message below.
                InicializaServer();
                throw new COMException(exT.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close would throw on it; otherwise Close
                // ends the service session in an orderly way.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
