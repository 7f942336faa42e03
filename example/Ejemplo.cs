/*
 * Runs one KSoLisdo session from the command line with args[0] as the data context and args[1],
 * args[2] as user and password. It logs in, creates CLIENTES if it is absent, sends two rows and
 * reads the table back, printing each result. A failed login prints the error, disposes the client
 * and exits with 1. Otherwise it disposes the client and exits with 0.
 */
using System;
using KSoLisdoBD;

namespace Ejemplo
{
    /// <summary>
    /// Does a COM client's part: connects, logs in, writes two rows and reads them back.
    /// Arguments: context, user, password.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KSoLisdo kso = new KSoLisdo();
            kso.Set_Appserver("NetTcpBinding_IKSoLisdoWCF", args[0]);
            object datos;
            string error;
            if (kso.ProgramLogin(new object[] { args[1], args[2] }, out datos, out error) == 1)
            {
                Console.WriteLine("ProgramLogin: " + error);
                kso.Dispose();
                return 1;
            }
            Console.WriteLine("ProgramLogin: " + string.Join(", ", (object[])datos));

            int filas = kso.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CLIENTES (CODIGO INTEGER PRIMARY KEY, NOMBRE)" }, out datos, out error);
            Console.WriteLine("EjecutarSQL: " + filas + " " + error);

            int errores;
            object owner = null;
            // Rows in the delta are joined by '\n' and fields by '|'. On a second run both codes
            // already exist, so both rows come back as rejected.
            object rechazadas = kso.AS_ApplyUpdates("CLIENTES", "1|Ana\n2|Luis", 0, out errores, ref owner);
            Console.WriteLine("AS_ApplyUpdates: " + errores + " errores " + rechazadas);

            int recsOut;
            object parametros = DBNull.Value;
            object registros = kso.AS_GetRecords("CLIENTES", -1, out recsOut, 0, "", ref parametros, ref owner);
            Console.WriteLine("AS_GetRecords: " + recsOut + " filas");
            Console.WriteLine(registros);

            kso.Dispose();
            return 0;
        }
    }
}
