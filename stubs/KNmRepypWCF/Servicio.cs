// Stand-in of the remote application server, which can't be had here: a plain WCF service of the
// IKNmRepypWCF contract that lets the library's code run. Each answer is computed from the call's
// input and the session's state; the data-provider records are one store shared by all sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmRepypBD.ServiceReference;

namespace KNmRepypWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmRepypWCF
    {
        private static readonly Dictionary<string, List<object>> g_proveedores = new Dictionary<string, List<object>>();

        private string g_usuario;
        private string g_empresa = "";

        /// <summary>
        /// Opens the host on net.tcp://localhost:pPuerto/IKNmRepypWCF, one service instance a session.
        /// </summary>
        public static ServiceHost Abrir(int pPuerto)
        {
            ServiceHost LvarHost = new ServiceHost(typeof(Servicio));
            ServiceEndpoint LvarEndpoint = LvarHost.AddServiceEndpoint(typeof(IKNmRepypWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + pPuerto + "/IKNmRepypWCF");
            TiposConocidos.Aplicar(LvarEndpoint.Contract);
            LvarHost.Open();
            return LvarHost;
        }

        public static void Main(string[] args)
        {
            ServiceHost LvarHost = Abrir(int.Parse(args[0]));
            Console.WriteLine("Servidor de prueba escuchando en el puerto " + args[0] + "; Enter lo detiene");
            Console.ReadLine();
            LvarHost.Close();
        }

        private static string Elemento(object[] pDatos, int pIndice)
        {
            return (pDatos != null && pDatos.Length > pIndice) ? Convert.ToString(pDatos[pIndice]) : "";
        }

        private void VerificarLogin()
        {
            if (g_usuario == null)
            {
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
        }

        private static List<object> Registros(string ProviderName)
        {
            List<object> LvarRegistros;
            if (!g_proveedores.TryGetValue(ProviderName, out LvarRegistros))
            {
                LvarRegistros = new List<object>();
                g_proveedores[ProviderName] = LvarRegistros;
            }
            return LvarRegistros;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            VerificarLogin();
            lock (g_proveedores)
            {
                Registros(ProviderName).Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            VerificarLogin();
            object[] LvarRetorn;
            lock (g_proveedores)
            {
                List<object> LvarRegistros = Registros(ProviderName);
                LvarRetorn = (Count < 0 ? LvarRegistros : LvarRegistros.Take(Count)).ToArray();
            }
            RecsOut = LvarRetorn.Length;
            return LvarRetorn;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            VerificarLogin();
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            VerificarLogin();
            lock (g_proveedores)
            {
                return string.Join(";", g_proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            VerificarLogin();
            lock (g_proveedores)
            {
                return Registros(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            VerificarLogin();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            VerificarLogin();
            lock (g_proveedores)
            {
                g_proveedores.Remove(ProviderName);
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string LvarUsuario = Elemento(pDataIN, 0);
            pDataOUT = new object[0];
            pStError = "";
            if (LvarUsuario == "" || Elemento(pDataIN, 1) == "")
            {
                pStError = (LvarUsuario == "") ? "Falta el usuario" : "Falta la clave";
                return 1;
            }
            g_usuario = LvarUsuario;
            pDataOUT = new object[] { LvarUsuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            VerificarLogin();
            pDataOUT = new object[] { g_usuario, g_empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            VerificarLogin();
            Console.WriteLine("Salida de " + g_usuario + " del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            VerificarLogin();
            pDataOUT = pArrPrograma.Select(LvarCodigo => (object)(LvarCodigo + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            VerificarLogin();
            Console.WriteLine("RMT: " + string.Join(", ", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            VerificarLogin();
            g_empresa = Elemento(pDataIN, 0);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            VerificarLogin();
            pDataOUT = new object[0];
            pStError = "";
            if (Elemento(pDataIN, 0) == "")
            {
                pStError = "Falta la sentencia SQL";
                return 1;
            }
            pDataOUT = pDataIN;
            return 0;
        }
    }
}
