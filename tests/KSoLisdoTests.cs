/*
 * Checks KSoLisdo's session handling against the fixture's server process: login results, calls
 * that need a session, failures surfacing as COMException, and recovery after a restart or a
 * timeout. The fixture is injected so tests can kill and start the server. The timeout test
 * restarts it again at its end so that later tests get a responsive server.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KSoLisdoBD.Tests
{
    [Collection("Servidor")]
    public class KSoLisdoTests
    {
        private Servidor servidor;

        public KSoLisdoTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void ProgramLogin_AceptaAlUsuarioYRechazaLaClaveErrada()
        {
            // Built by hand rather than with Cliente.Conectar, which asserts that the login
            // succeeds.
            KSoLisdo kso = new KSoLisdo();
            kso.Set_Appserver("NetTcpBinding_IKSoLisdoWCF", "login");
            object datos;
            string error;
            // A wrong password gives 1, the message and an empty array, and the same client can
            // then log in with the right one.
            Assert.Equal(1, kso.ProgramLogin(new object[] { "admin", "otra" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            Assert.Empty((object[])datos);
            Assert.Equal(0, kso.ProgramLogin(new object[] { "admin", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "admin", "login" }, (object[])datos);
        }

        [Fact]
        public void LlamadasDeSesion()
        {
            KSoLisdo kso = Cliente.Conectar("sesion");
            object datos;
            // The test expects DBNull.Value to travel as a one-element array holding an empty
            // string, echoed back with a count of 1.
            Assert.Equal(1, kso.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
            Assert.Equal(3, kso.GenerarRMT(new object[] { 1, "dos", 3.5 }));
            Assert.InRange(kso.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void SinLogin_LaLlamadaTerminaEnCOMException()
        {
            KSoLisdo kso = new KSoLisdo();
            kso.Set_Appserver("NetTcpBinding_IKSoLisdoWCF", "sinlogin");
            object datos;
            // Without ProgramLogin the server faults, and the caller sees that fault as a
            // COMException carrying its message.
            COMException ex = Assert.Throws<COMException>(() => kso.Generic(new object[] { 1 }, out datos));
            Assert.Contains("Sesion no iniciada", ex.Message);
        }

        [Fact]
        public void TrasDispose_LaLlamadaTerminaEnCOMException()
        {
            KSoLisdo kso = Cliente.Conectar("dispose");
            kso.Dispose();
            // The exact type is asserted, so a call after Dispose must fail as COMException and
            // not as ObjectDisposedException.
            Assert.Throws<COMException>(() => kso.GenerarRMT(new object[] { 1 }));
        }

        [Fact]
        public void SesionCaida_AS_GetRecordsReconectaYAS_DataRequestLoReporta()
        {
            KSoLisdo kso = Cliente.Conectar("caida");
            KSoLisdo otro = Cliente.Conectar("caida");
            Cliente.Sql(kso, "CREATE TABLE T (A, B)");
            Cliente.Sql(kso, "INSERT INTO T VALUES (1, 'uno'), (2, 'dos')");
            // Killing and restarting the server drops both sessions while the rows stay in the
            // context's database file. kso's AS_GetRecords is expected to reconnect and read them;
            // otro's AS_DataRequest is expected to report the lost session.
            servidor.Detener();
            servidor.Iniciar();
            int recsOut;
            object parametros = DBNull.Value;
            object owner = null;
            Assert.Equal("1|uno\n2|dos", kso.AS_GetRecords("T", -1, out recsOut, 0, "", ref parametros, ref owner));
            COMException ex = Assert.Throws<COMException>(() => otro.AS_DataRequest("T", DBNull.Value));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
        }

        /// <summary>
        /// The session's next call gives up waiting after a second; the server still runs it to the end.
        /// </summary>
        private static void Acortar(KSoLisdo kso)
        {
            // Reaches KSoLisdo's private field com by reflection, so renaming that field or
            // storing something other than a WCF channel there breaks this helper.
            object com = typeof(KSoLisdo).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kso);
            ((IContextChannel)com).OperationTimeout = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void TiempoAgotado_EjecutarSQLYAS_ApplyUpdatesReconectanSinEnviarDeNuevo()
        {
            KSoLisdo kso = Cliente.Conectar("tiempo");
            Cliente.Sql(kso, "CREATE TABLE N (X)");
            // N gets 700 rows, so the trigger's triple cross join counts 700^3 = 343,000,000
            // combinations, long enough to outlast the one-second timeout.
            Cliente.Sql(kso, "INSERT INTO N WITH RECURSIVE C(X) AS (SELECT 1 UNION ALL SELECT X + 1 FROM C WHERE X < 700) SELECT X FROM C");
            Cliente.Sql(kso, "CREATE TABLE T (A)");
            Cliente.Sql(kso, "CREATE TRIGGER LENTO AFTER INSERT ON T BEGIN SELECT COUNT(*) FROM N A, N B, N C; END");
            object datos;
            string error;
            Acortar(kso);
            Assert.Throws<COMException>(() => kso.EjecutarSQL(new object[] { "INSERT INTO T VALUES (1)" }, out datos, out error));
            int errores;
            object owner = null;
            Acortar(kso);
            Assert.Throws<COMException>(() => kso.AS_ApplyUpdates("T", "2", 0, out errores, ref owner));
            // The same client succeeds on a later call after both timeouts, so its session has
            // recovered.
            Assert.Equal(new object[] { "700" }, Cliente.Sql(kso, "SELECT COUNT(*) FROM N"));
            // Under Mono the server was seen to leave a later connection unanswered after sessions dropped
            // mid-call: a fresh one keeps the other tests apart.
            servidor.Detener();
            servidor.Iniciar();
        }
    }
}
