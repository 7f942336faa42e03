/*
 * Exposes a sessionful WCF service to COM clients, both as a Midas IAppServer and as a set of
 * business calls, by forwarding every call through one shared channel held in com. Set_Appserver
 * must run first to build the channel, and ProgramLogin must run next. Both save their inputs so
 * that InicializaServer can rebuild the channel and replay the login. Each forwarding method
 * reshapes COM variants into object arrays, calls the channel and turns failures into
 * COMException. On a CommunicationException, six of the AS_ methods and EjecutarSQL reconnect and
 * retry once. AS_Execute and the remaining business methods only report the failure.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KactusDiscovery;

namespace KSoLisdoBD
{
    /// <summary>
    /// The dual class interface and the ProgId let late-bound COM clients create the class by name
    /// and call its members directly.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("89583813-D2AD-440F-A7CC-868EC98A8861"), ProgId("KSoLisdoBD.KSoLisdo")]
    public class KSoLisdo : IKSoLisdo, IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced as a whole by Set_Appserver, both on first setup and on every reconnect from
        /// InicializaServer; the previous channel is aborted.
        /// </summary>
        private ServiceReference.IKSoLisdoWCF com;
        /// <summary>
        /// Text appended to the exception type name when a call times out, and in several business
        /// methods when communication fails. The AS_ methods append it with no separator, so the
        /// result reads "System.TimeoutException" followed directly by the text. The later methods
        /// insert two spaces.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Holds the login payload from the most recent ProgramLogin call. InicializaServer sends
        /// it again after rebuilding the channel. It is assigned before the server call, so even a
        /// login that fails replaces it.
        /// </summary>
        private object g_data_in;

        /// <summary>
        /// Receives the output of the login that InicializaServer replays.
        /// </summary>
        private object g_data_out;

        /// <summary>
        /// Holds the error text from the replayed login. InicializaServer uses it as the
        /// COMException message when that login returns 1.
        /// </summary>
        private string g_Txterror;

        /// <summary>
        /// Guardo Primer Parametro EndpointConfigurationName
        /// </summary>
        private string g_endpointConfigurationName;

        /// <summary>
        /// Guardo Segundo Parametro ContextoData
        /// </summary>
        private string g_contextoData;


        /// <summary>
        /// On CommunicationException it reconnects, logs in again and repeats the call once. A second
        /// failure escapes uncaught as a raw WCF exception. On TimeoutException it reconnects and logs
        /// in again but does not repeat the call, since the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultAS_ApplyUpdates =
                    this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reference would reach COM as an empty variant. DBNull.Value marshals as a
                // Null variant instead.
                if (resultAS_ApplyUpdates == null)
                {
                    return DBNull.Value;
                }
                return resultAS_ApplyUpdates;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // above the CommunicationException clause. If it moved below, server faults would
                // trigger a reconnect instead of being reported. Only the fault message is passed
                // on, without the type name.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object resultAS_ApplyUpdates =
                    this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultAS_ApplyUpdates == null)
                {
                    return DBNull.Value;
                }
                return resultAS_ApplyUpdates;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other exception is reported as its full type name joined directly to its
                // message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes "". Params is
        /// wrapped as a one-element array unless it already is an object array, so DBNull becomes
        /// {""} and an integer 5 becomes {5}. Unlike AS_ApplyUpdates, a timeout here also triggers
        /// a reconnect and one more attempt, because fetching records does not change data.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] listaParam;
            if ((Params is object[]) && !(Params is DBNull))
            {
                listaParam = (object[])Params;
            }
            else
            {
                listaParam = new object[1];
                listaParam[0] = Params;
            }
            try
            {
                object resultAS_GetRecords =
                    this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref listaParam,
                                           ref OwnerData);
                // The caller's Params is always reset to "" after a successful call, so any values
                // the server writes into listaParam are not returned to COM.
                Params = "";
                return resultAS_GetRecords;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object resultAS_GetRecords =
                    this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref listaParam,
                                           ref OwnerData);
                Params = "";
                return resultAS_GetRecords;
            }
            catch (TimeoutException)
            {
                // A failure of this second attempt is thrown from inside the catch block. It is
                // not caught by the clauses below and reaches the caller as the raw exception.
                InicializaServer();
                object resultAS_GetRecords =
                    this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref listaParam,
                                           ref OwnerData);
                Params = "";
                return resultAS_GetRecords;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Data must be DBNull or an object array. DBNull becomes {""}, and any other type throws
        /// InvalidCastException here, outside the try, so the caller gets it unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] listaParam;
            if (!(Data is DBNull))
            {
                listaParam = (object[])Data;
            }
            else
            {
                listaParam = new object[1];
                listaParam[0] = "";
            }


            try
            {
                return this.com.AS_DataRequest(ProviderName, listaParam);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After InicializaServer reconnects and logs in, the request is sent once more. A
                // second failure escapes this catch block unwrapped.
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, listaParam);
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported without reconnecting, so the current channel is kept.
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
                // Same pattern as AS_DataRequest: reconnect and retry once on a communication
                // failure, and report a timeout without reconnecting.
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
                // OwnerData passes by reference through the channel, so any value the server
                // returns replaces the caller's value.
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
                // Row is forwarded as received, with no array conversion.
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This is the only AS_ method that never reconnects. A communication failure is reported
        /// with just its message, and the channel stays as it is until Set_Appserver or another
        /// method's reconnect branch replaces it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
               throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #region Metodos Reales

        /// <summary>
        /// p_data_in must be an object array. A failed cast is caught by the last clause and
        /// reported with only its message. This method never calls InicializaServer, so the login
        /// replay inside InicializaServer cannot recurse.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                object[] p_data_out2;
                int result =
                    this.com.ProgramLogin((object[])p_data_in, out p_data_out2, out p_txtError);
                p_data_out = p_data_out2;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // On a communication failure or a timeout, the method returns 0 with a boxed 0 as
                // the output and the exception message as the error text. InicializaServer throws
                // only on a result of 1, so a replayed login that fails this way lets the retried
                // call go ahead on the new channel.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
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

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objPar1;

            // DBNull becomes the single-element array {""}. Any other value must be an object
            // array, and a failed cast happens before the try, so it escapes unwrapped.
            if (pDataIN is DBNull)
            {
                objPar1 = new object[1];
                objPar1[0] = "";
            }
            else
            {
                objPar1 = (object[])pDataIN;
            }

            try
            {
                object[] pDataOUT2;
                int result = this.com.Generic(objPar1, out pDataOUT2);

                pDataOUT = pDataOUT2;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic does not reconnect. A dropped channel is reported with the inactivity
                // text, so the COM client has to start a new session.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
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
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here on, the type name and the message are separated by two spaces.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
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
                this.com.ActualizarSalidas(pStCodProg);

                return;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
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
                object[] pDataOUT2;

                // The cast sits inside the try, so a non-array argument is reported through the
                // last clause as InvalidCastException plus its message.
                object[] arrPrograma = (object[])pArrPrograma;

                this.com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);

                pDataOUT = pDataOUT2;

                return;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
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
            object[] arrParam;

            try
            {

                // Same rule as in BuscarPathProgramaArreglo: a bad argument type is turned into a
                // COMException by the final clause.
                arrParam = (object[])pDataIN;

                return this.com.GenerarRMT(arrParam);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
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
                // The argument must be an object array. The call returns nothing, so success shows
                // only as the absence of an exception.
                object[] pTmpINPUT = (object[])pDataIN;
                this.com.AsignaEmpresa(pTmpINPUT);

                return;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// On CommunicationException it reconnects, logs in again and runs the SQL once more. On
        /// TimeoutException it reconnects and logs in again but does not run the SQL once more, since
        /// the first attempt may already have reached the server.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                // A failed cast here is caught by the final clause. A failure inside the retry
                // branch below escapes unwrapped.
                object[] pTmpINPUT = (object[])pDataIN;
                object[] pDataOUT2;

                int result = this.com.EjecutarSQL(pTmpINPUT, out pDataOUT2, out pStError);

                pDataOUT = pDataOUT2;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The array is cast again because variables declared inside the try are not in
                // scope in the catch block.
                object[] pTmpINPUT = (object[])pDataIN;
                object[] pDataOUT2;

                int result = this.com.EjecutarSQL(pTmpINPUT, out pDataOUT2, out pStError);

                pDataOUT = pDataOUT2;

                return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion




        /// <summary>
        /// The steps run in this order because the login has to travel over the new channel. Both
        /// saved values come from earlier Set_Appserver and ProgramLogin calls. Exceptions from
        /// either step, including a COMException from the login, propagate to the method that asked
        /// for the reconnect.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_endpointConfigurationName, g_contextoData);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }

        }


        /// <summary>
        /// The endpoint configuration name and the context data are both passed to ServiceWrapper.
        /// They are saved so InicializaServer can rebuild the channel.
        /// </summary>
        public void Set_Appserver(string endpointConfigurationName, string contextoData)
        {
            // The parameters are stored before the channel is built, so a later reconnect reuses
            // these exact values.
            g_endpointConfigurationName = endpointConfigurationName;
            g_contextoData = contextoData;

            // Abort is used rather than Close because the old channel is likely faulted, and Close
            // on a faulted channel throws.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<ServiceReference.IKSoLisdoWCF>(endpointConfigurationName, contextoData).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
        


        /// <summary>
        /// If Set_Appserver was never called, com is null and disposing does nothing.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Abort a faulted channel; otherwise close it normally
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
