using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace KSoLisdoBD.Tests
{
    /// <summary>
    /// Runs the stand-in server under mono as its own process, in a fresh temporary folder.
    /// </summary>
    public class Servidor : IDisposable
    {
        private string carpeta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private Process proceso;

        public Servidor()
        {
            Directory.CreateDirectory(carpeta);
            Iniciar();
        }

        /// <summary>
        /// Starts the server on the same folder and waits for its line.
        /// </summary>
        public void Iniciar()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KSoLisdoServer.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
            info.WorkingDirectory = carpeta;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            proceso = Process.Start(info);
            proceso.StandardOutput.ReadLine();
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        public void Dispose()
        {
            Detener();
        }
    }

    [CollectionDefinition("Servidor")]
    public class ColeccionServidor : ICollectionFixture<Servidor>
    {
    }
}

namespace KSoLisdoBD.Tests
{
    /// <summary>
    /// What a COM client does first: Set_Appserver, then ProgramLogin.
    /// </summary>
    public static class Cliente
    {
        public static KSoLisdo Conectar(string contexto)
        {
            KSoLisdo kso = new KSoLisdo();
            kso.Set_Appserver("NetTcpBinding_IKSoLisdoWCF", contexto);
            object datos;
            string error;
            Assert.Equal(0, kso.ProgramLogin(new object[] { "admin", "clave" }, out datos, out error));
            return kso;
        }

        public static object[] Sql(KSoLisdo kso, params object[] sqlYValores)
        {
            object datos;
            string error;
            Assert.True(kso.EjecutarSQL(sqlYValores, out datos, out error) >= 0, error);
            return (object[])datos;
        }
    }
}
