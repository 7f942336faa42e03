/*
 * Checks KSoLisdo's data calls end to end against the server process that the shared Servidor
 * fixture runs. Each test logs in under a context name of its own, so its tables stay apart from
 * those of other tests. ConTabla gives most of them a CLIENTES table holding 1|uno, 2|dos and
 * 3|tres. Results are compared as text, with fields joined by '|' and rows by '\n'.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KSoLisdoBD.Tests
{
    [Collection("Servidor")]
    public class DatosTests
    {
        /// <summary>
        /// CREATE TABLE has no IF NOT EXISTS, so a context name can go through ConTabla only once
        /// per fixture. The fixture starts in a new temporary folder, so each run begins empty.
        /// </summary>
        private static KSoLisdo ConTabla(string contexto)
        {
            KSoLisdo kso = Cliente.Conectar(contexto);
            Cliente.Sql(kso, "CREATE TABLE CLIENTES (CODIGO INTEGER PRIMARY KEY, NOMBRE)");
            Cliente.Sql(kso, "INSERT INTO CLIENTES VALUES (?, ?), (?, ?), (?, ?)", 1, "uno", 2, "dos", 3, "tres");
            return kso;
        }

        [Fact]
        public void EjecutarSQL_EscribeYLeeFilasYDevuelveElErrorDeSQLite()
        {
            KSoLisdo kso = ConTabla("sql");
            object datos;
            string error;
            // With ? bound to 1, rows 2 and 3 match, so a query returns the number of rows read
            // (2). The DELETE below instead returns the rows affected, here 1.
            Assert.Equal(2, kso.EjecutarSQL(new object[] { "SELECT * FROM CLIENTES WHERE CODIGO > ?", 1 }, out datos, out error));
            Assert.Equal(new object[] { "2|dos", "3|tres" }, (object[])datos);
            Assert.Equal(1, kso.EjecutarSQL(new object[] { "DELETE FROM CLIENTES WHERE CODIGO = ?", 3 }, out datos, out error));
            // An SQLite error is not thrown here: the call gives -1, the message in error and an
            // empty array.
            Assert.Equal(-1, kso.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
            Assert.Empty((object[])datos);
        }

        [Fact]
        public void AS_ApplyUpdates_CuentaYDevuelveLasFilasRechazadas()
        {
            KSoLisdo kso = ConTabla("applyupdates");
            int errores;
            object owner = null;
            // When no row is rejected, the result is DBNull.Value rather than null.
            Assert.Equal(DBNull.Value, kso.AS_ApplyUpdates("CLIENTES", "4|cuatro\n5|cinco", 0, out errores, ref owner));
            Assert.Equal(0, errores);
            // Rows are applied one at a time: 6 goes in, while 2 hits an existing key. Only that
            // row comes back, and errores is 1.
            Assert.Equal("2|otro", kso.AS_ApplyUpdates("CLIENTES", "6|seis\n2|otro", 0, out errores, ref owner));
            Assert.Equal(1, errores);
            Assert.Equal(new object[] { "6" }, Cliente.Sql(kso, "SELECT MAX(CODIGO) FROM CLIENTES"));
        }

        [Fact]
        public void AS_GetRecords_LimitaLasFilasYDevuelveLosErroresComoCOMException()
        {
            KSoLisdo kso = ConTabla("getrecords");
            int recsOut;
            object parametros = DBNull.Value;
            object owner = null;
            // Count 2 caps the three rows at two. The test expects a null CommandText to read the
            // whole table and parametros to come back as an empty string.
            Assert.Equal("1|uno\n2|dos", kso.AS_GetRecords("CLIENTES", 2, out recsOut, 0, null, ref parametros, ref owner));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parametros);
            parametros = new object[] { 2 };
            Assert.Equal("3|tres", kso.AS_GetRecords("CLIENTES", -1, out recsOut, 0, "SELECT * FROM CLIENTES WHERE CODIGO > ?", ref parametros, ref owner));
            // The SQLite error reaches the caller as a COMException carrying the server's message.
            COMException ex = Assert.Throws<COMException>(() => kso.AS_GetRecords("X", -1, out recsOut, 0, "SELECT * FROM NOHAY", ref parametros, ref owner));
            Assert.Contains("no such table: NOHAY", ex.Message);
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParams()
        {
            KSoLisdo kso = ConTabla("providers");
            Cliente.Sql(kso, "CREATE TABLE PEDIDOS (NUMERO)");
            object owner = null;
            Assert.Equal("CLIENTES\nPEDIDOS", kso.AS_GetProviderNames());
            Assert.Equal("CODIGO|NOMBRE", kso.AS_GetParams("CLIENTES", ref owner));
        }

        [Fact]
        public void AS_RowRequestYAS_DataRequest()
        {
            KSoLisdo kso = ConTabla("rowrequest");
            object owner = null;
            // Rows are matched on rowid, which equals CODIGO because an INTEGER PRIMARY KEY column
            // is SQLite's rowid. Code 9 matches nothing and gives null.
            Assert.Equal("2|dos", kso.AS_RowRequest("CLIENTES", 2, 0, ref owner));
            Assert.Null(kso.AS_RowRequest("CLIENTES", 9, 0, ref owner));
            // Gives the table's row count: 3 after ConTabla.
            Assert.Equal(3, kso.AS_DataRequest("CLIENTES", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_DejaEnOwnerDataLasFilasCambiadas()
        {
            KSoLisdo kso = ConTabla("execute");
            object parametros = "nuevo";
            object owner = null;
            // OwnerData comes back holding the number of changed rows: codes 1 and 2 are below 3.
            kso.AS_Execute("CLIENTES", "UPDATE CLIENTES SET NOMBRE = ? WHERE CODIGO < 3", ref parametros, ref owner);
            Assert.Equal(2, owner);
            Assert.Equal(new object[] { "1|nuevo", "2|nuevo", "3|tres" }, Cliente.Sql(kso, "SELECT * FROM CLIENTES"));
        }

        [Fact]
        public void ActualizarSalidasYBuscarPathProgramaArreglo()
        {
            KSoLisdo kso = Cliente.Conectar("programas");
            // SALIDAS is created on first use, so no setup is needed; the new row pairs the
            // logged-in user with the program code.
            kso.ActualizarSalidas("P01");
            Assert.Equal(new object[] { "admin|P01" }, Cliente.Sql(kso, "SELECT USUARIO, PROGRAMA FROM SALIDAS"));
            Cliente.Sql(kso, "CREATE TABLE PROGRAMAS (CODIGO, RUTA)");
            Cliente.Sql(kso, "INSERT INTO PROGRAMAS VALUES ('P01', 'C:\\uno.exe'), ('P02', 'C:\\dos.exe')");
            object rutas;
            // The unknown code P09 gives an empty string in its slot, so the output stays aligned
            // with the input order.
            kso.BuscarPathProgramaArreglo(new object[] { "P02", "P09", "P01" }, "", "", "admin", out rutas);
            Assert.Equal(new object[] { "C:\\dos.exe", "", "C:\\uno.exe" }, (object[])rutas);
        }

        [Fact]
        public void AsignaEmpresa_CadaEmpresaTieneSusTablas()
        {
            KSoLisdo kso = Cliente.Conectar("empresas");
            // Each company gets its own database, so after switching to E2 only DE_E2 is listed.
            kso.AsignaEmpresa(new object[] { "E1" });
            Cliente.Sql(kso, "CREATE TABLE DE_E1 (A)");
            kso.AsignaEmpresa(new object[] { "E2" });
            Cliente.Sql(kso, "CREATE TABLE DE_E2 (A)");
            Assert.Equal("DE_E2", kso.AS_GetProviderNames());
        }
    }
}
