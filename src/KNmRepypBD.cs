/*
 * Exposes a WCF session channel to COM clients: KNmRepyp forwards each COM call to the operation
 * of the same name on IKNmRepypWCF. Along the way it converts COM variants into the object[]
 * shapes that contract needs, and turns most exceptions into COMException. Set_Appserver must run
 * first, because it creates the channel held in com. ProgramLogin then stores its input so that
 * InicializaServer can later rebuild the channel and replay the login. Some calls react to a
 * CommunicationException by calling InicializaServer and retrying once, while others only report
 * it, so the retry policy differs per method; Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;
using KNmRepypBD.ServiceReference;

namespace KNmRepypBD
{

    /// <summary>
    /// COM-visible contract with a fixed GUID, so clients registered against it keep binding to the
    /// same interface identity.
    /// </summary>
    [ComVisible(true)]
    [Guid("03E350B8-CEC3-4BFA-BEA3-5F7B2EE3CBE9")]
    public interface IKNmRepyp
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        /// <summary>
        /// Returns the service's result code; InicializaServer treats a return of 1 as a failed
        /// login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual lets COM clients bind to the class's public members both early and late, and the
    /// ProgId lets them create it by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("93D4BE5A-CD98-4C13-A592-15EDC6211F62")]
    [ProgId("KNmRepypBD.KNmRepyp")]
    public class KNmRepyp : IKNmRepyp, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Appended after the exception type name for timeouts and some connection failures; its
        /// text asks the user to log in again after inactivity.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Channel created by Set_Appserver and null until then, so a call made earlier raises a
        /// NullReferenceException inside its try that the general catch reports as a COMException.
        /// </summary>
        private IKNmRepypWCF com;

        /// <summary>
        /// Login input kept by ProgramLogin so that InicializaServer can replay it; g_data_out and
        /// g_Txterror only collect the output of that replay.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port last passed to Set_Appserver, which InicializaServer reuses when it
        /// rebuilds the channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;


        /// <summary>
        /// Rebuilds the channel from the stored server and port and logs in again with the stored
        /// input. It throws a COMException with the server's error text when the login returns 1,
        /// and lets any other code through so the caller's retry goes ahead.
        /// </summary>
        private void InicializaServer() { 

            Set_Appserver(g_servidor, g_puerto);
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw (new COMException(g_Txterror));

        }


        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException is caught before CommunicationException, its base class, so a fault
            // reported by the server becomes a COMException instead of triggering a reconnect.
            try
            {
                object ObjRetorn = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value so the COM caller receives a null
                // variant rather than an empty one.
                return (ObjRetorn == null) ? System.DBNull.Value : ObjRetorn;
            }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            {
                // If the repeated call throws, that exception leaves the method unwrapped, because
                // the sibling catch clauses of a try do not handle exceptions raised inside a
                // catch.
                InicializaServer();
                object ObjRetorn = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (ObjRetorn == null) ? System.DBNull.Value : ObjRetorn;
            }
            catch (TimeoutException oE)
            {
                // A timeout is not retried: the server may already have applied the delta.
                throw new COMException(oE.GetType().FullName + Message);
            }
            catch (Exception oE)
            { throw new COMException(oE.GetType().FullName + oE.Message); }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalizes COM values before sending. A DBNull Params becomes "" and is then wrapped
            // like any non-array, so DBNull ends up as { "" } and a lone 5 as { 5 }, while an
            // array passes unchanged.
            if (CommandText == null) { CommandText = ""; }
            if (Params is System.DBNull) { Params = ""; }
            object[] LvarParams;
            if (Params is object[] && !(Params is System.DBNull)) { LvarParams = (object[])Params; }
            else { LvarParams = new object[] { Params }; }
                
            try
            {
                object ObjRetorn = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref LvarParams, ref OwnerData);
                // The caller's Params is reset to "" instead of receiving LvarParams, so parameter
                // values the service returns through the ref argument do not reach COM.
                Params = "";
                return ObjRetorn;
            }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            {
                InicializaServer();
                object ObjRetorn = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref LvarParams, ref OwnerData);
                Params = "";
                return ObjRetorn;
            }
            catch (TimeoutException oE)
            {
                // Unlike AS_ApplyUpdates, this read also reconnects and retries once after a
                // timeout.
                InicializaServer();
                object ObjRetorn = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref LvarParams, ref OwnerData);
                Params = "";
                return ObjRetorn;
            }
            catch (Exception oE)
            { throw new COMException(oE.GetType().FullName + oE.Message); }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pDataIN;
            // Any value other than DBNull is cast to object[] before the try, so a non-array Data
            // raises an InvalidCastException that is not converted to a COMException; DBNull is
            // sent as { "" }.
            if (!(Data is System.DBNull)) { pDataIN = (object[])Data; }
            else { pDataIN = new object[] { "" }; }
            try
            { return this.com.AS_DataRequest(ProviderName, pDataIN); }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            {
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, pDataIN);
            }
            catch (TimeoutException oE)
            { throw new COMException(oE.GetType().FullName + Message); }
            catch (Exception oE)
            { throw new COMException(oE.GetType().FullName + oE.Message); }
        }

        public object AS_GetProviderNames()
        {
            try
            { return this.com.AS_GetProviderNames(); }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            {
                // Same single reconnect-and-retry as the other AS_ reads; a timeout is reported
                // without retrying.
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException oE)
            { throw new COMException(oE.GetType().FullName + Message); }
            catch (Exception oE)
            { throw new COMException(oE.GetType().FullName + oE.Message); }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            { return this.com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            {
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException oE)
            { throw new COMException(oE.GetType().FullName + Message); }
            catch (Exception oE)
            { throw new COMException(oE.GetType().FullName + oE.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            { return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            {
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException oE)
            { 
                throw new COMException(oE.GetType().FullName + Message);
            }
            catch (Exception oE)
            {
                throw new COMException(oE.GetType().FullName + oE.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a connection failure is reported at once with the exception's own
        /// message, and a timeout with the type name followed by Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            { this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            { throw new COMException(oE.Message); }
            catch (TimeoutException oE)
            { throw new COMException(oE.GetType().FullName + Message); }
            catch (Exception oE)
            { throw new COMException(oE.GetType().FullName + oE.Message); }
        }

        /// <summary>
        /// Stores both values so that InicializaServer can rebuild the channel with them. This
        /// aborts the previous channel, releasing its connection, and replaces this.com.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            this.g_servidor = pStServidor;
            this.g_puerto = pStPuerto;
            
            // The new wrapper is built before the old channel is aborted, so if building it
            // throws, com keeps the previous channel while g_servidor and g_puerto already hold
            // the new values.
            ServiceWrapper<IKNmRepypWCF> LvarServicio = new ServiceWrapper<IKNmRepypWCF>(pStServidor, pStPuerto);
            if (this.com != null)
            {
                ((System.ServiceModel.IClientChannel)this.com).Abort();
            }
            this.com = LvarServicio.Channel;
        }

        /// <summary>
        /// On a connection failure or timeout this returns 0, with 0 in p_data_out and the
        /// exception text in p_txtError, instead of throwing; faults and other exceptions become
        /// COMException with the bare message.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so the input of a login that fails is still what
                // InicializaServer replays later.
                this.g_data_in = p_data_in;

                // p_data_in must be an object[]; otherwise the cast throws inside the try and the
                // caller gets a COMException carrying only the cast message.
                object[] _data_in = (object[])p_data_in;
                object[] _data_out;
                
                int LvarRetorn = this.com.ProgramLogin(_data_in, out _data_out,out p_txtError);
                p_data_out = _data_out;
                return LvarRetorn;
            }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            { p_data_out = 0; p_txtError = oE.Message; return 0; }
            catch (TimeoutException oE)
            { p_data_out = 0; p_txtError= oE.Message; return 0; }
            catch (Exception oE)
            { throw new COMException(oE.Message); }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] LObj;
            int LvarRetorn;
            // DBNull is sent as { "" }; any other value is cast outside the try, so a value of the
            // wrong type is not wrapped in a COMException.
            if (pDataIN is System.DBNull) { LObj = new object[] { "" }; }
            else { LObj = (object[])pDataIN; } 

            // Connection failures and timeouts are not retried here; both report the exception
            // type name directly followed by Message.
            try
            {
                object[] _data_out;
                LvarRetorn = this.com.Generic(LObj, out _data_out);
                pDataOUT = _data_out;
                return LvarRetorn;
            }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            { throw new COMException(oE.GetType().FullName + Message); }
            catch (TimeoutException oE)
            { throw new COMException(oE.GetType().FullName + Message); }
            catch (Exception oE)
            { throw new COMException(oE.GetType().FullName + oE.Message); }
        }

        /// <summary>
        /// Like the next four methods, this one never reconnects, and its messages put two spaces
        /// between the exception type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try {return this.com.BuscarFechaServidor();}
            catch (FaultException oE)
            { throw (new COMException(oE.Message)); }
            catch (CommunicationException oE)
            { throw (new COMException(oE.GetType().FullName + "  " + Message)); }
            catch (TimeoutException oE)
            { throw (new COMException(oE.GetType().FullName + "  " + Message)); }
            catch (Exception oE)
            { throw (new COMException(oE.GetType().FullName + "  " + oE.Message)); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try {this.com.ActualizarSalidas(pStCodProg);}
            catch (FaultException oE)
            { throw (new COMException(oE.Message)); }
            catch (CommunicationException oE)
            { throw (new COMException(oE.GetType().FullName + "  " + Message)); }
            catch (TimeoutException oE)
            { throw (new COMException(oE.GetType().FullName + "  " + Message)); }
            catch (Exception oE)
            { throw (new COMException(oE.GetType().FullName + "  " + oE.Message)); }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array pArrPrograma is reported as a
                // COMException.
                object[] _arrPrograma = (object[])pArrPrograma;
                object[] _data_out;
                this.com.BuscarPathProgramaArreglo(_arrPrograma, pStParams, pStTipUsua, pStCodUsua, out _data_out);
                pDataOUT = _data_out;
            }
            catch (FaultException oE)
            { throw (new COMException(oE.Message)); }
            catch (CommunicationException oE)
            { throw (new COMException(oE.GetType().FullName + "  " + Message)); }
            catch (TimeoutException oE)
            { throw (new COMException(oE.GetType().FullName + "  " + Message)); }
            catch (Exception oE)
            { throw (new COMException(oE.GetType().FullName + "  " + oE.Message)); }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The int returned by the service is passed to the COM caller unchanged.
                object[] _data_in = (object[])pDataIN;
                return this.com.GenerarRMT(_data_in);
            }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            { throw (new COMException(oE.GetType().FullName + "  " + Message)); }
            catch (TimeoutException oE)
            { throw (new COMException(oE.GetType().FullName + "  " + Message)); }
            catch (Exception oE)
            { throw (new COMException(oE.GetType().FullName + "  " + oE.Message)); }            
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] _data_in = (object[])pDataIN;
                this.com.AsignaEmpresa(_data_in);
            }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            { throw (new COMException(oE.GetType().FullName + "  " + Message)); }
            catch (TimeoutException oE)
            { throw (new COMException(oE.GetType().FullName + "  " + Message)); }
            catch (Exception oE)
            { throw (new COMException(oE.GetType().FullName + "  " + oE.Message)); }            
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] _data_in = (object[])pDataIN;
                object[] _data_out;
                int LvarRetorn = this.com.EjecutarSQL(_data_in, out _data_out, out pStError);
                pDataOUT = _data_out;
                
                return LvarRetorn;
            }
            catch (FaultException oE)
            { throw new COMException(oE.Message); }
            catch (CommunicationException oE)
            {
                // EjecutarSQL retries once after a connection failure, like AS_ApplyUpdates and
                // AS_GetRecords.
                InicializaServer();
                // The input is cast again because variables declared in the try block are out of
                // scope in the catch.
                object[] _data_in = (object[])pDataIN;
                object[] _data_out;
                int LvarRetorn = this.com.EjecutarSQL(_data_in, out _data_out, out pStError);
                pDataOUT = _data_out;

                return LvarRetorn;
            }
            catch (TimeoutException oE)
            { 
                // A timeout is not retried: the server may still be executing the statement.
                throw (new COMException(oE.GetType().FullName + "  " + Message));
            }
            catch (Exception oE)
            { throw new COMException(oE.GetType().FullName + "  " + oE.Message); }            
        }

        void OnChannelFaulted(object sender, System.EventArgs e)
        {}

        /// <summary>
        /// Closing a faulted WCF channel throws, so a faulted channel is aborted instead, while a
        /// channel in any other state is closed gracefully.
        /// </summary>
        public void Dispose()
        { 
            if (this.com != null)
            {
                if (((System.ServiceModel.IClientChannel)this.com).State ==
                CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)this.com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)this.com).Close();
                }
            }
        }
    }
}
