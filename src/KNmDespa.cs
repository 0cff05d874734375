/*
 * Exposes a COM-visible object that passes each call to a session-based WCF service contract and,
 * for most failures, rethrows them as COMException. Set_Appserver must run first: it saves two
 * connection values and opens the channel held in com. ProgramLogin saves its input in g_data_in.
 * For AS_DataRequest, AS_GetParams, AS_GetProviderNames, AS_RowRequest and AS_GetRecords, a
 * CommunicationException leads to InicializaServer, which reopens the channel from the saved
 * values and replays that login; the call is then repeated once. Before each call, COM inputs such
 * as DBNull or a single value are reshaped into the object[] forms the contract takes.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KactusDiscovery;
using KNmDespaBD.ServiceReference;

namespace KNmDespaBD
{
    /// <summary>
    /// AutoDual builds a class interface from every public method, so the AS_ calls are reachable
    /// from COM even though IKNmDespa declares only the service-specific calls; the ProgId allows
    /// late-bound creation by name.
    /// </summary>
    [ComVisible(true), Guid("CC519B9A-38BB-4D63-A91C-E1E9DB581502"), ProgId("KNmDespaBD.KNmDespa"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmDespa : IKNmDespa, IAppServer, IDisposable
    {
        /// <summary>
        /// Session-bound WCF channel. It is replaced wholesale by Set_Appserver, which aborts the
        /// old channel.
        /// </summary>
        private IAppServerService com;
        /// <summary>
        /// Appended right after the exception's type name on timeouts, and on communication errors
        /// in some methods. The AS_ methods and Generic add no separator, for example
        /// "System.TimeoutExceptionEl tiempo...". The other methods put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Input of the most recent ProgramLogin call, stored before the service is reached so that
        /// InicializaServer can replay it after a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the data output of a replayed login; nothing else reads it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from a replayed login; it becomes the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Connection values from the last Set_Appserver call, kept so that InicializaServer can
        /// build an identical new channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// Leaves com null. Until Set_Appserver runs, any call dereferences null, and the general
        /// catch reports it as a COMException that starts with "System.NullReferenceException".
        /// </summary>
        public KNmDespa()
        {
        }

        /// <summary>
        /// Rebuilds the session: it opens a fresh channel, which aborts the current one, and then
        /// logs in again with the saved input. Only a result of 1 raises. Any other value lets the
        /// caller go on to its retry, including the 0 that ProgramLogin returns when the channel
        /// itself fails.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_valueA, this.g_valueB);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// No retry: the server may already have applied the changes, so a communication error or
        /// a timeout is reported, as in AS_Execute.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is turned into DBNull.Value, so the COM caller gets a Null variant
                // rather than an Empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (TimeoutException exception)
            {
                // The timeout's own text is replaced by the inactivity message, so the caller sees
                // only the type name and that message.
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                // Any other exception, such as an invalid cast, keeps its own text after the type
                // name.
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            // A DBNull argument becomes a one-element array holding an empty string. Any other
            // value must already be an object[].
            if (!(Data is DBNull))
            {
                data = (object[])Data;
            }
            else
            {
                data = new object[] { "" };
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException exception)
            {
                // FaultException derives from CommunicationException, so this clause has to stay
                // first. Errors reported by the server are therefore rethrown and never trigger a
                // reconnect.
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // A transport failure means the session is lost: the channel is reopened and the
                // login replayed before the same request is sent once more.
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, data);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Not retried, in the same way as AS_ApplyUpdates, because the command may already
                // have run on the server.
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so any value the service sends back replaces
                // the caller's.
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call once. OwnerData is resent as it stands after the
                // failed attempt.
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                // No arguments to adapt; the reply is returned as is.
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect-and-repeat path as AS_DataRequest.
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes "", which the next line then wraps. For example, DBNull gives { "" },
            // the integer 5 gives { 5 }, and an object[] is passed through unchanged.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] paramArray = (Params is object[]) ? (object[])Params : new object[] { Params };
            try
            {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                // The array returned by the service in paramArray is copied back to the caller's Params.
                Params = paramArray;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // The retry reuses paramArray as already filled in, so any changes the first failed
                // call made to it are not reverted.
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = paramArray;
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = paramArray;
                return result;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed through unchanged. Its shape is left to the service, which
                // declares object[] as a known type.
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Reconnect and single repeat, as in AS_GetParams.
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time as the service reports it.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // Neither a communication error nor a timeout reconnects here. Both are reported
                // with the type name, two spaces and the inactivity message, and the exception's
                // own text is dropped.
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // No reconnect on any failure; errors are only reshaped for COM.
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so an input that is not an object[] is reported as
                // System.InvalidCastException followed by two spaces.
                object[] data = (object[])pDataIN;
                this.com.AsignaEmpresa(data);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// The out value is set only after the service returns. On any failure, a COMException is
        /// raised instead.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataOut;
                object[] data = (object[])pArrPrograma;
                this.com.BuscarPathProgramaArreglo(data, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                // The typed array is widened to object, so COM receives a SAFEARRAY of variants.
                pDataOUT = dataOut;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result, and passes through its data and error text. The
        /// error text is set by the service, not by this wrapper.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data = (object[])pDataIN;
                object[] dataOut;
                int result = this.com.EjecutarSQL(data, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // Not retried: the statement may already have run on the server.
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;
            // DBNull is sent as { "" }, the same as in AS_DataRequest. Like EjecutarSQL, this
            // call is never retried.
            if (pDataIN is DBNull)
            {
                data = new object[] { "" };
            }
            else
            {
                // A value that is neither DBNull nor object[] fails this cast before the try.
                data = (object[])pDataIN;
            }
            try
            {
                object[] dataOut;
                int result = this.com.Generic(data, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // Like the AS_ methods, the type name and message are joined with no separator.
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result without interpreting it.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data = (object[])pDataIN;
                return this.com.GenerarRMT(data);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Used by COM callers and by InicializaServer. A failed transport does not throw here: it
        /// returns 0 and sets the error text instead.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so the input is kept for later replays even when this
                // attempt fails.
                this.g_data_in = p_data_in;
                object[] data = (object[])p_data_in;
                object[] dataOut;
                int result = this.com.ProgramLogin(data, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // On a transport failure or timeout, the data output is set to the boxed integer
                // 0, not to an array, and the exception's message goes to p_txtError.
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (Exception exception)
            {
                // Unlike the other methods, the message here omits the exception's type name.
                throw new COMException(exception.Message);
            }
        }

        /// <summary>
        /// Keeps the values, then swaps channels. The new channel is assigned before the old one is
        /// aborted, so if building the new one throws, com still holds the previous channel.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            IAppServerService anterior = this.com;
            this.com = new ServiceWrapper<IAppServerService>(valueA, valueB).Channel;
            // Abort ends the old channel at once, without the close handshake that a broken
            // session could not finish.
            if (anterior != null)
            {
                ((IClientChannel)anterior).Abort();
            }
        }

        /// <summary>
        /// A faulted channel cannot be closed gracefully, so it is aborted. Otherwise it is closed
        /// normally. com keeps its reference after either path.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }
        }
    }

    /// <summary>
    /// The dual COM interface under its own Guid, listing only the service-specific calls. The AS_
    /// methods are exposed through the class interface instead.
    /// </summary>
    [Guid("6E824E2E-24C0-44B5-8801-C1FF5CA3B456"), ComVisible(true)]
    public interface IKNmDespa
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
