using System;
using KNmRepypBD;

namespace Example
{
    /// <summary>
    /// Does the desktop client's part: creates KNmRepyp, connects it to HOST PORT, logs in with
    /// USER PASSWORD, then stores one record through the Midas calls and reads the records back.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmRepyp LvarServidor = new KNmRepyp();
            LvarServidor.Set_Appserver(args[0], args[1]);

            object LvarDataOut;
            string LvarError;
            int LvarRetorn = LvarServidor.ProgramLogin(new object[] { args[2], args[3] }, out LvarDataOut, out LvarError);
            Console.WriteLine("ProgramLogin: " + LvarRetorn + " " + LvarError);
            if (LvarRetorn == 1)
            {
                return;
            }

            DateTime LvarFecha = LvarServidor.BuscarFechaServidor();
            Console.WriteLine("Fecha del servidor: " + LvarFecha);

            Midas.IAppServer LvarAppServer = LvarServidor;
            object LvarOwnerData = "";
            int LvarErrores;
            LvarAppServer.AS_ApplyUpdates("Ejemplo", new object[] { args[2], LvarFecha }, 0, out LvarErrores, ref LvarOwnerData);

            int LvarRecsOut;
            object LvarParams = DBNull.Value;
            object[] LvarRegistros = (object[])LvarAppServer.AS_GetRecords("Ejemplo", -1, out LvarRecsOut, 0, "", ref LvarParams, ref LvarOwnerData);
            Console.WriteLine("Registros leidos: " + LvarRecsOut);
            foreach (object[] LvarRegistro in LvarRegistros)
            {
                Console.WriteLine("  " + string.Join(" | ", LvarRegistro));
            }
            LvarServidor.Dispose();
        }
    }
}
