/*
 * Runs KNmRepyp against Servicio hosted in the same process, each test on a port of its own. The
 * constructor opens the host and Dispose aborts it. Nuevo gives a client with no login and
 * Conectar a client logged in as "ana". Guardar and Leer wrap AS_ApplyUpdates and AS_GetRecords on
 * the test's own provider. CortarConexion restarts the host, and tests call it to cut the client
 * sessions.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KNmRepypBD;
using KNmRepypWCF;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Goes through KNmRepyp as the desktop client does, against the stand-in server opened
    /// in-process on a loopback port of each test's own.
    /// </summary>
    public class KNmRepypTests : IDisposable
    {
        /// <summary>
        /// Shared by all test instances; Interlocked.Increment keeps two constructors running at
        /// once from taking the same port, so successive tests get 18401, 18402 and so on.
        /// </summary>
        private static int g_ultimoPuerto = 18400;

        /// <summary>
        /// Field initializers run before the constructor body, so the port is already set when
        /// g_proveedor is built from it.
        /// </summary>
        private readonly int g_puerto = Interlocked.Increment(ref g_ultimoPuerto);
        private readonly string g_proveedor;
        private ServiceHost g_host;
        private object g_ownerData = "";

        public KNmRepypTests()
        {
            // Servicio keeps records in a static dictionary shared by every host in the process,
            // so a name unique to the test, such as "Proveedor18401", keeps tests from seeing each
            // other's records.
            g_proveedor = "Proveedor" + g_puerto;
            g_host = Servicio.Abrir(g_puerto);
        }

        public void Dispose()
        {
            // Abort ends the host at once instead of the graceful close, so client channels a test
            // leaves open don't hold up disposal.
            g_host.Abort();
        }

        private KNmRepyp Nuevo()
        {
            KNmRepyp LvarServidor = new KNmRepyp();
            LvarServidor.Set_Appserver("localhost", g_puerto.ToString());
            return LvarServidor;
        }

        /// <summary>
        /// Servicio refuses every call but ProgramLogin and BuscarFechaServidor until a login with
        /// a non-empty user and password has set the session's user.
        /// </summary>
        private KNmRepyp Conectar()
        {
            KNmRepyp LvarServidor = Nuevo();
            object LvarDataOut;
            string LvarError;
            Assert.Equal(0, LvarServidor.ProgramLogin(new object[] { "ana", "clave" }, out LvarDataOut, out LvarError));
            return LvarServidor;
        }

        private void Guardar(Midas.IAppServer pServidor, object pDelta)
        {
            int LvarErrores;
            // Servicio returns null here, and the client is expected to turn that into
            // DBNull.Value.
            Assert.Equal(DBNull.Value, pServidor.AS_ApplyUpdates(g_proveedor, pDelta, 0, out LvarErrores, ref g_ownerData));
            Assert.Equal(0, LvarErrores);
        }

        private object[] Leer(Midas.IAppServer pServidor, int pCount, out int pRecsOut)
        {
            object LvarParams = DBNull.Value;
            object LvarRetorn = pServidor.AS_GetRecords(g_proveedor, pCount, out pRecsOut, 0, null, ref LvarParams, ref g_ownerData);
            // Params goes in as DBNull.Value and is expected back as "".
            Assert.Equal("", LvarParams);
            return (object[])LvarRetorn;
        }

        /// <summary>
        /// Closes the host and opens it again on the same port: the client's session is gone.
        /// </summary>
        private void CortarConexion()
        {
            // The new host creates fresh Servicio instances with no logged-in user, so old client
            // sessions are gone, while saved records survive in the static store.
            g_host.Close();
            g_host = Servicio.Abrir(g_puerto);
        }

        [Fact]
        public void Set_Appserver_y_ProgramLogin_devuelven_el_usuario()
        {
            KNmRepyp LvarServidor = Nuevo();
            object LvarDataOut;
            string LvarError;
            Assert.Equal(0, LvarServidor.ProgramLogin(new object[] { "ana", "clave" }, out LvarDataOut, out LvarError));
            Assert.Equal(new object[] { "ana" }, LvarDataOut);
        }

        [Fact]
        public void Un_login_fallido_devuelve_1_y_un_p_data_in_que_no_es_arreglo_da_COMException()
        {
            KNmRepyp LvarServidor = Nuevo();
            object LvarDataOut;
            string LvarError;
            // An empty password makes the stub return 1 with "Falta la clave"; a missing user
            // would give "Falta el usuario" instead.
            Assert.Equal(1, LvarServidor.ProgramLogin(new object[] { "ana", "" }, out LvarDataOut, out LvarError));
            Assert.Equal("Falta la clave", LvarError);
            Assert.Throws<COMException>(() => LvarServidor.ProgramLogin(DBNull.Value, out LvarDataOut, out LvarError));
        }

        [Fact]
        public void Una_llamada_antes_del_login_da_COMException_con_el_texto_del_fault()
        {
            KNmRepyp LvarServidor = Nuevo();
            // Servicio throws a FaultException from its login check, and the client is expected to
            // rethrow it as a COMException with the same text.
            COMException LvarError = Assert.Throws<COMException>(() => LvarServidor.GenerarRMT(new object[] { "a" }));
            Assert.Equal("La sesion no ha ingresado: llame primero a ProgramLogin", LvarError.Message);
        }

        [Fact]
        public void AS_GetRecords_devuelve_lo_que_guardo_AS_ApplyUpdates()
        {
            KNmRepyp LvarServidor = Conectar();
            Guardar(LvarServidor, new object[] { "ana", 1 });
            Guardar(LvarServidor, new object[] { "luis", 2 });
            int LvarRecsOut;
            // Count 1 takes only the first saved record, {"ana", 1}; the Count of -1 below returns
            // both.
            object[] LvarRegistros = Leer(LvarServidor, 1, out LvarRecsOut);
            Assert.Equal(1, LvarRecsOut);
            Assert.Equal(new object[] { new object[] { "ana", 1 } }, LvarRegistros);
            Assert.Equal(2, Leer(LvarServidor, -1, out LvarRecsOut).Length);
        }

        [Fact]
        public void AS_ApplyUpdates_devuelve_DBNull_por_el_null_del_servicio()
        {
            Guardar(Conectar(), "registro");
        }

        [Fact]
        public void Las_otras_llamadas_del_proveedor()
        {
            Midas.IAppServer LvarServidor = Conectar();
            Guardar(LvarServidor, "registro");
            // Other tests' providers may be listed too, because the store is shared, so the test
            // checks for membership instead of equality.
            Assert.Contains(g_proveedor, ((string)LvarServidor.AS_GetProviderNames()).Split(';'));
            // The stub's AS_GetParams answers with the provider's record count, here one.
            Assert.Equal(1, LvarServidor.AS_GetParams(g_proveedor, ref g_ownerData));
            Assert.Equal("fila", LvarServidor.AS_RowRequest(g_proveedor, "fila", 0, ref g_ownerData));
            Assert.Equal(3, LvarServidor.AS_DataRequest(g_proveedor, new object[] { 1, 2, 3 }));
            // The stub answers with the length of the array it receives, so DBNull.Value is
            // expected to arrive as a one-element array.
            Assert.Equal(1, LvarServidor.AS_DataRequest(g_proveedor, DBNull.Value));
        }

        [Fact]
        public void AS_Execute_borra_los_registros_del_proveedor()
        {
            Midas.IAppServer LvarServidor = Conectar();
            Guardar(LvarServidor, "registro");
            object LvarParams = "";
            LvarServidor.AS_Execute(g_proveedor, "borrar", ref LvarParams, ref g_ownerData);
            // AS_Execute removed the provider, and AS_GetParams then recreates it empty, giving 0.
            Assert.Equal(0, LvarServidor.AS_GetParams(g_proveedor, ref g_ownerData));
        }

        [Fact]
        public void Generic_devuelve_usuario_empresa_asignada_y_entrada()
        {
            KNmRepyp LvarServidor = Conectar();
            LvarServidor.AsignaEmpresa(new object[] { "E01" });
            object LvarDataOut;
            Assert.Equal(2, LvarServidor.Generic(new object[] { "x", 5 }, out LvarDataOut));
            // The output is user, assigned company, then the input: "ana", "E01", "x", 5, and the
            // return is the input length 2.
            Assert.Equal(new object[] { "ana", "E01", "x", 5 }, LvarDataOut);
            Assert.Equal(1, LvarServidor.Generic(DBNull.Value, out LvarDataOut));
            // DBNull.Value arrives as one element, which comes back as "".
            Assert.Equal(new object[] { "ana", "E01", "" }, LvarDataOut);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_actual()
        {
            DateTime LvarAntes = DateTime.Now;
            DateTime LvarFecha = Conectar().BuscarFechaServidor();
            // One second of slack on each side allows for the clock's resolution and the time the
            // call takes.
            Assert.InRange(LvarFecha, LvarAntes.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void ActualizarSalidas_y_GenerarRMT_llegan_al_servidor()
        {
            KNmRepyp LvarServidor = Conectar();
            TextWriter LvarConsola = Console.Out;
            StringWriter LvarSalida = new StringWriter();
            // Servicio writes to the console in this same process, so capturing Console.Out shows
            // what reached the server; the finally restores it even when an assertion fails.
            Console.SetOut(LvarSalida);
            try
            {
                LvarServidor.ActualizarSalidas("PRG7");
                Assert.Equal(2, LvarServidor.GenerarRMT(new object[] { "r1", "r2" }));
            }
            finally
            {
                Console.SetOut(LvarConsola);
            }
            Assert.Contains("ana del programa PRG7", LvarSalida.ToString());
            Assert.Contains("r1, r2", LvarSalida.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_un_path_por_programa()
        {
            object LvarDataOut;
            Conectar().BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-a", "U", "ana", out LvarDataOut);
            // The stub builds each path as the code plus ".exe " plus the parameters.
            Assert.Equal(new object[] { "P1.exe -a", "P2.exe -a" }, LvarDataOut);
        }

        [Fact]
        public void EjecutarSQL_devuelve_0_y_los_datos_o_1_y_el_error()
        {
            KNmRepyp LvarServidor = Conectar();
            object LvarDataOut;
            string LvarError;
            Assert.Equal(0, LvarServidor.EjecutarSQL(new object[] { "select 1", 7 }, out LvarDataOut, out LvarError));
            Assert.Equal(new object[] { "select 1", 7 }, LvarDataOut);
            // An empty first element makes the stub return 1 with an error text; otherwise it
            // echoes the input with 0.
            Assert.Equal(1, LvarServidor.EjecutarSQL(new object[] { "" }, out LvarDataOut, out LvarError));
            Assert.NotEmpty(LvarError);
        }

        [Fact]
        public void Despues_de_Dispose_una_llamada_da_COMException()
        {
            KNmRepyp LvarServidor = Conectar();
            LvarServidor.Dispose();
            object LvarDataOut;
            Assert.Throws<COMException>(() => LvarServidor.Generic(new object[] { "x" }, out LvarDataOut));
        }

        [Fact]
        public void Tras_un_corte_AS_GetRecords_reconecta_repite_el_login_y_responde()
        {
            KNmRepyp LvarServidor = Conectar();
            Guardar(LvarServidor, "registro");
            CortarConexion();
            int LvarRecsOut;
            // The record saved before the cut is still in the static store, so the read succeeds
            // only if the client reconnected and logged in again.
            Assert.Equal(new object[] { "registro" }, Leer(LvarServidor, -1, out LvarRecsOut));
            Assert.Equal(1, LvarRecsOut);
        }

        /// <summary>
        /// Under Mono a cut shows on the next call as a TimeoutException. A timed-out call may
        /// already have run on the server, so EjecutarSQL and AS_ApplyUpdates don't send it again.
        /// </summary>
        [Fact]
        public void Tras_un_timeout_Generic_EjecutarSQL_y_AS_ApplyUpdates_dan_COMException_de_inactividad()
        {
            KNmRepyp LvarGeneric = Conectar();
            KNmRepyp LvarSQL = Conectar();
            KNmRepyp LvarUpdates = Conectar();
            CortarConexion();
            string LvarInactividad = "El tiempo de inactividad ha sido superado";
            object LvarDataOut;
            string LvarError;
            int LvarErrores;
            Assert.Contains(LvarInactividad, Assert.Throws<COMException>(() => LvarGeneric.Generic(new object[] { "x" }, out LvarDataOut)).Message);
            Assert.Contains(LvarInactividad, Assert.Throws<COMException>(() => LvarSQL.EjecutarSQL(new object[] { "select 1" }, out LvarDataOut, out LvarError)).Message);
            Assert.Contains(LvarInactividad, Assert.Throws<COMException>(() => LvarUpdates.AS_ApplyUpdates(g_proveedor, "registro", 0, out LvarErrores, ref g_ownerData)).Message);
            int LvarRecsOut;
            // A fresh session reads this test's provider: an empty result shows that the failed
            // AS_ApplyUpdates stored nothing.
            Assert.Empty(Leer(Conectar(), -1, out LvarRecsOut));
        }

        [Fact]
        public void Tras_un_corte_ProgramLogin_devuelve_0_con_el_error()
        {
            KNmRepyp LvarServidor = Conectar();
            CortarConexion();
            object LvarDataOut;
            string LvarError;
            // After the cut, the login is expected to return 0 while still reporting a non-empty
            // error.
            Assert.Equal(0, LvarServidor.ProgramLogin(new object[] { "ana", "clave" }, out LvarDataOut, out LvarError));
            Assert.NotEmpty(LvarError);
        }
    }
}
