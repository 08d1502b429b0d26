/*
 * Exposes a WCF session channel to COM callers through IKGnAppla, IAppServer and IDisposable,
 * forwarding each call to the channel held in com and converting failures into COMException.
 * Set_Appserver must run first, because until then com is null. ProgramLogin should follow, since
 * it stores its input for InicializaServer to replay. When a call hits a dropped connection,
 * AS_ApplyUpdates, AS_GetRecords and EjecutarSQL rebuild the channel, log in again and retry once
 * after a communication failure or a timeout. AS_DataRequest, AS_GetProviderNames, AS_GetParams
 * and AS_RowRequest retry only after a communication failure, and the rest report the error.
 * Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime;
using System.ServiceModel;
using Midas;
using KGnApplaBD.ServiceReference;
using KactusDiscovery;

namespace KGnApplaBD
{
    /// <summary>
    /// Registers the class for COM with a fixed GUID and ProgId, and AutoDual exposes its public
    /// members through a dual class interface as well as IKGnAppla.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0743C934-4440-44ED-8DC4-686358C40288")]
    [ProgId("KGnApplaBD.KGnAppla")]

    public class KGnAppla : IKGnAppla, IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, so any call made before then fails on a null reference,
        /// which the generic catch clauses wrap. Set_Appserver and Dispose cast it to
        /// IClientChannel, so the object that ServiceWrapper returns must implement that interface.
        /// </summary>
        private IKGnApplaWCF com;

        /// <summary>
        /// User-facing text for communication and timeout errors, appended after the exception's
        /// type name. Some methods join the two directly and others put two spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The last input given to ProgramLogin, which InicializaServer sends again after
        /// rebuilding the channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output of the replayed login in InicializaServer. It is not returned to any caller.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text of the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Kept with g_StServicio so InicializaServer can rebuild the channel with the same
        /// endpoint.
        /// </summary>
        private string g_StDireccion;
        private string g_StServicio;

        /// <summary>
        /// Guardar los registros modificados, agregados o eliminados en la base de datos que representa el servidor de aplicaciones.
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor</param>
        /// <param name="Delta">canttidad poseedora de los regitros modificados</param>
        /// <param name="MaxErrors">Máximo de errores</param>
        /// <param name="ErrorCount">Cantidad de errores</param>
        /// <param name="OwnerData">Arreglo sel Sqlstattement</param>
        /// <returns>Campo de error</returns>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result from the service reaches the COM caller as DBNull.Value instead of
                // null.
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException faultEx)
            {
                // This clause comes before CommunicationException because FaultException derives
                // from it. If the order were swapped, service faults would go to the retry branch
                // instead of being reported. Every method in this class keeps the same order.
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel, logs in again and repeats the call once. An exception
                // thrown by the retry is not handled by the sibling catch clauses, so it leaves
                // the method as it is, not as a COMException.
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                return com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (Exception ex)
            {
                // The type name and the message are joined with no separator, for example
                // "System.InvalidCastException" followed directly by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Recuperar registros de la base de datos existentes en el servidor de aplicaciones
        /// </summary>
        /// <param name="ProviderName">Nombre del Proveedor</param>
        /// <param name="Count">Cantidad</param>
        /// <param name="RecsOut">Cantidad de registros recuperados</param>
        /// <param name="Options">Opciones</param>
        /// <param name="CommandText">Comando SQLSatetement</param>
        /// <param name="Params">Arreglo con datos del Sqlstatement</param>
        /// <param name="OwnerData">Arreglo con la data necesaria para el DataSet</param>
        /// <returns></returns>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // A DBNull value becomes "" and is then wrapped below, so DBNull reaches the service
            // as a one-element array holding "".
            if (Params is DBNull)
                Params = "";

            // The service expects an array. An object[] passes through unchanged, while a single
            // value such as 5 is sent as { 5 }.
            object[] lObjArrParams;
            if (Params is object[])
                lObjArrParams = (object[])Params;
            else
            {
                lObjArrParams = new object[1];
                lObjArrParams[0] = Params;
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lObjArrParams, ref OwnerData);
                // Parameter values the service returned through the ref array go back to the caller.
                Params = lObjArrParams;
                return result;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();                
                // The retry sends the same lObjArrParams and OwnerData that the failed call used.
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lObjArrParams, ref OwnerData);
                Params = lObjArrParams;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lObjArrParams, ref OwnerData);
                Params = lObjArrParams;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Recibe un nombre del proveedor y un objeto de datos que es una cadena del nombre del DataSet
        /// el cual es creado en el servidor de aplicaciones.
        /// </summary>
        /// <param name="ProviderName">Nombre del Proveedor</param>
        /// <param name="Data">Nombre del Dataset</param>
        /// <returns></returns>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] lObjArrData;

            // Any value other than DBNull is cast to object[]. A null passes the cast and is sent
            // as null. The cast sits outside the try, so a non-array value raises
            // InvalidCastException directly, not a COMException.
            if (!(Data is System.DBNull))
                lObjArrData = (object[])Data;
            else
            {
                // A DBNull value is sent as { "" }.
                lObjArrData = new object[1];
                lObjArrData[0] = "";
            }            

            try
            {
                return com.AS_DataRequest(ProviderName, lObjArrData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, lObjArrData);
            }
            catch (TimeoutException timeoutEx)
            {
                // A timeout here does not retry. It reports the type name followed by the
                // inactivity text.
                throw new COMException(timeoutEx.GetType().FullName + Message);                
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Obtener los nombres de los proveedores disponibles.
        /// </summary>
        /// <returns>Arreglo de proveedores</returns>
        public object AS_GetProviderNames()
        {            
            try
            {
                // No conversion is needed here: the call takes no arguments and the result goes
                // back as returned.
                return com.AS_GetProviderNames();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Obtener los valores de los parámetros actuales asociados al proveedor específico
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor</param>
        /// <param name="OwnerData">Dataset que conseguirá el contenido</param>
        /// <returns>Crea la lista con los parámetros</returns>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {                      
            try
            {
                // OwnerData is passed by reference, so whatever the service writes back to it
                // reaches the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // The retry reuses the same OwnerData reference. A timeout does not retry and is
                // reported instead.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Forwards Row and RequestType unchanged. Like AS_GetParams, it retries only after a
        /// communication failure.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {            
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Ejecutar un sqlstatement realizado por un usuario.
        /// </summary>
        /// <param name="ProviderName">Nombre del proveedor</param>
        /// <param name="CommandText">Ejecuta el contenido de la instrucción</param>
        /// <param name="Params">Consigue los parámetros requeridos a partir del sqlstatement</param>
        /// <param name="OwnerData">Dataset que consigue el contenido general del sqlstatement</param>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute never retries. Both communication failures and timeouts end in a
                // COMException.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                // Unlike most methods, this reports the communication exception's own message,
                // without the type name or the inactivity text.
                throw new COMException(commEx.Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #region servidor de aplicaciones usando el servicio wcf

        /// <summary>
        /// Creates a new channel every time it is called. The previous channel is aborted first,
        /// which releases its connection and session.
        /// </summary>
        public void Set_Appserver(string pStDireccion, string pStServicio)
        {
            // Stored before the channel is built, so InicializaServer can call this method again
            // with the same values.
            g_StDireccion = pStDireccion;
            g_StServicio = pStServicio;

            // Abort ends the old channel at once without a graceful close. Because the contract
            // requires a session, anything tied to the old session is not carried to the new
            // channel, so a login is needed again.
            if (com != null)
                ((IClientChannel)com).Abort();

            // Replaces com, so every later call goes through the new channel.
            com = new ServiceWrapper<IKGnApplaWCF>(pStDireccion, pStServicio).Channel;
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored input before a retry. A login
        /// result of 1, which a login that hits a communication failure or timeout also returns, is
        /// treated as failure and raises the error text.
        /// </summary>
        private void InicializaServer()
        {
            // Replaying the login also writes g_data_in again with the same value.
            Set_Appserver(g_StDireccion, g_StServicio);
            // Only a result of exactly 1 stops the retry. Any other login result lets the calling
            // method repeat its operation.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even an input that fails the cast is kept for a later
                // replay.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last catch reports as a
                // COMException with only its message. A null input passes the cast and is sent as
                // null.
                object[] pDataIN = (object[])p_data_in;

                object[] pDataOUT;
                int pIntErr = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return pIntErr;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                // A communication failure returns 1 with the message in p_txtError instead of
                // throwing.
                p_data_out = 0;
                // p_data_out becomes the integer 0 rather than an array, so callers should check
                // the return value before using it.
                p_txtError = commEx.Message;
                return 1;
            }
            catch (TimeoutException timeoutEx)
            {
                p_data_out = 0;
                p_txtError = timeoutEx.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this omits the exception's type name from the message.
                throw new COMException(ex.Message);
            }
        }

        #endregion

        #region KactusWebFunc

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lObjArrDatos;

            // As in AS_DataRequest, DBNull is sent as { "" }, and any other value is cast outside
            // the try, so a non-array input escapes as InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                lObjArrDatos = new object[1];
                lObjArrDatos[0] = "";
            }
            else
                lObjArrDatos = (object[])pDataIN;

            try
            {
                object[] lObjArrResp;

                int lIntErr = com.Generic(lObjArrDatos, out lObjArrResp);
                pDataOUT = lObjArrResp;
                return lIntErr;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                // Generic does not retry. A communication failure is reported as the type name
                // followed directly by the inactivity text.
                throw new COMException(commEx.GetType().FullName + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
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
                // No retry here. The catch clauses below put two spaces between the type name and
                // the text.
                return com.BuscarFechaServidor();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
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
                // The program code is sent unchanged, and a failure of any kind is reported
                // without a retry.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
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
                // The cast is inside the try, so a non-array argument ends in the generic catch as
                // a COMException that includes the type name.
                object[] lObjArrProg = (object[])pArrPrograma;

                object[] lArrInfo;
                com.BuscarPathProgramaArreglo(lObjArrProg, pStParams, pStTipUsua, pStCodUsua, out lArrInfo);
                pDataOUT = lArrInfo;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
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
                // The return value is whatever count the service reports, passed back unchanged.
                object[] lObjArrDatos = (object[])pDataIN;

                int lIntAfectados = com.GenerarRMT(lObjArrDatos);

                return lIntAfectados;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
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
                // A non-array input is reported through the generic catch, as in
                // BuscarPathProgramaArreglo.
                object[] lObjArrDatos = (object[])pDataIN;

                com.AsignaEmpresa(lObjArrDatos);

            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException commEx)
            {
                throw new COMException(commEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Declared outside the try so the catch clauses can assign it again.
            object[] lObjArrDatos;
            try
            {
                lObjArrDatos = (object[])pDataIN;

                object[] lObjArrResp;
                int lIntErr = com.EjecutarSQL(lObjArrDatos, out lObjArrResp, out pStError);
                pDataOUT = lObjArrResp;
                return lIntErr;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The array is cast again because C# does not treat a variable assigned inside the
                // try as definitely assigned in a catch block.
                lObjArrDatos = (object[])pDataIN;

                object[] lObjArrResp;
                int lIntErr = com.EjecutarSQL(lObjArrDatos, out lObjArrResp, out pStError);
                pDataOUT = lObjArrResp;
                return lIntErr;
            }
            catch (TimeoutException)
            {
                // Timeouts are retried in the same way as communication failures, and the out
                // parameters take the values from the retried call.
                InicializaServer();
                lObjArrDatos = (object[])pDataIN;

                object[] lObjArrResp;
                int lIntErr = com.EjecutarSQL(lObjArrDatos, out lObjArrResp, out pStError);
                pDataOUT = lObjArrResp;
                return lIntErr;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted. Any other
                // channel is closed, which ends its session.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
