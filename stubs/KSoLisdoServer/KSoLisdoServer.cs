// Stand-in for the back end's server, a host program these machines lack. It serves IKSoLisdoWCF
// over net.tcp, one instance per session, takes its users from appSettings (key the user, value the
// password) and keeps one SQLite database per data context in its working folder. It runs until it
// is killed.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using KSoLisdoBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KSoLisdoServer
{
    public static class Program
    {
        public static void Main()
        {
            ServiceHost host = new ServiceHost(typeof(KSoLisdoWCF));
            host.Open();
            Console.WriteLine("KSoLisdoServer escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// One instance per session. Rows travel as text: fields joined by '|', rows joined by '\n'.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KSoLisdoWCF : IKSoLisdoWCF
    {
        private string usuario;
        private string contexto;
        private string empresa;

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LeerContexto();
            if (ConfigurationManager.AppSettings[Convert.ToString(pDataIN[0])] != Convert.ToString(pDataIN[1]))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario, contexto };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] valores = new object[pDataIN.Length - 1];
            Array.Copy(pDataIN, 1, valores, 0, valores.Length);
            using (SqliteConnection conexion = Abrir())
            {
                try
                {
                    using (SqliteDataReader lector = Comando(conexion, (string)pDataIN[0], valores).ExecuteReader())
                    {
                        List<object> filas = Filas(lector, -1);
                        pDataOUT = filas.ToArray();
                        pStError = "";
                        return lector.FieldCount > 0 ? filas.Count : lector.RecordsAffected;
                    }
                }
                catch (SqliteException ex)
                {
                    pDataOUT = new object[0];
                    pStError = ex.Message;
                    return -1;
                }
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string sql = CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText;
            using (SqliteConnection conexion = Abrir())
            using (SqliteDataReader lector = Comando(conexion, sql, Params).ExecuteReader())
            {
                List<object> filas = Filas(lector, Count);
                RecsOut = filas.Count;
                return string.Join("\n", filas);
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<string> errores = new List<string>();
            using (SqliteConnection conexion = Abrir())
            {
                foreach (string fila in ((string)Delta).Split('\n'))
                {
                    string[] campos = fila.Split('|');
                    string sql = "INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", Array.ConvertAll(campos, c => "?")) + ")";
                    try
                    {
                        Comando(conexion, sql, campos).ExecuteNonQuery();
                    }
                    catch (SqliteException)
                    {
                        errores.Add(fila);
                    }
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            using (SqliteConnection conexion = Abrir())
            {
                return Convert.ToInt32(Comando(conexion, "SELECT COUNT(*) FROM " + ProviderName).ExecuteScalar());
            }
        }

        public object AS_GetProviderNames()
        {
            using (SqliteConnection conexion = Abrir())
            using (SqliteDataReader lector = Comando(conexion, "SELECT name FROM sqlite_master WHERE type = 'table'").ExecuteReader())
            {
                return string.Join("\n", Filas(lector, -1));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            using (SqliteConnection conexion = Abrir())
            using (SqliteDataReader lector = Comando(conexion, "SELECT * FROM " + ProviderName).ExecuteReader())
            {
                string[] columnas = new string[lector.FieldCount];
                for (int i = 0; i < columnas.Length; i++)
                {
                    columnas[i] = lector.GetName(i);
                }
                return string.Join("|", columnas);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            using (SqliteConnection conexion = Abrir())
            using (SqliteDataReader lector = Comando(conexion, "SELECT * FROM " + ProviderName + " WHERE rowid = ?", Row).ExecuteReader())
            {
                List<object> filas = Filas(lector, 1);
                return filas.Count == 0 ? null : filas[0];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            using (SqliteConnection conexion = Abrir())
            {
                OwnerData = Comando(conexion, CommandText, Params).ExecuteNonQuery();
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            using (SqliteConnection conexion = Abrir())
            {
                Comando(conexion, "CREATE TABLE IF NOT EXISTS SALIDAS (USUARIO, PROGRAMA, FECHA)").ExecuteNonQuery();
                Comando(conexion, "INSERT INTO SALIDAS VALUES (?, ?, ?)", usuario, pStCodProg, DateTime.Now).ExecuteNonQuery();
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            using (SqliteConnection conexion = Abrir())
            {
                for (int i = 0; i < pArrPrograma.Length; i++)
                {
                    object ruta = Comando(conexion, "SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", pArrPrograma[i]).ExecuteScalar();
                    pDataOUT[i] = Convert.ToString(ruta);
                }
            }
        }

        private void LeerContexto()
        {
            contexto = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>("ContextoData", "http://kactus");
        }

        /// <summary>
        /// Every call but ProgramLogin and BuscarFechaServidor needs a logged-in session.
        /// </summary>
        private void Validar()
        {
            LeerContexto();
            if (usuario == null)
            {
                throw new FaultException("Sesion no iniciada");
            }
        }

        /// <summary>
        /// The database of the session's data context, and of its company once AsignaEmpresa set one.
        /// </summary>
        private SqliteConnection Abrir()
        {
            Validar();
            string archivo = contexto + (empresa == null ? "" : "_" + empresa) + ".db";
            SqliteConnection conexion = new SqliteConnection("Data Source=" + archivo);
            conexion.Open();
            return conexion;
        }

        private static SqliteCommand Comando(SqliteConnection conexion, string sql, params object[] valores)
        {
            SqliteCommand comando = new SqliteCommand(sql, conexion);
            foreach (object valor in valores)
            {
                comando.Parameters.Add(new SqliteParameter { Value = valor });
            }
            return comando;
        }

        /// <summary>
        /// At most cantidad rows as text; all of them when cantidad is -1.
        /// </summary>
        private static List<object> Filas(SqliteDataReader lector, int cantidad)
        {
            List<object> filas = new List<object>();
            while (filas.Count != cantidad && lector.Read())
            {
                object[] campos = new object[lector.FieldCount];
                lector.GetValues(campos);
                filas.Add(string.Join("|", campos));
            }
            return filas;
        }
    }
}
