using System;
using System.Linq;
using System.Runtime.InteropServices;
using KNmHejecBD;
using Xunit;

namespace KNmHejecBD.Tests
{
    /// <summary>
    /// Each job of KNmHejec through ServiceWrapper and net.tcp to the stand-in server. Every test
    /// keeps to providers of its own, since the server's store is shared.
    /// </summary>
    public class KNmHejecTests : IClassFixture<StandIn>
    {
        readonly StandIn server;
        object owner;

        public KNmHejecTests(StandIn server) { this.server = server; }

        /// <summary>
        /// params gathers the values, so Row("a", "1") is the two-value row {"a", "1"}, keyed on
        /// the server by its first value.
        /// </summary>
        static object[] Row(params object[] values) { return values; }

        void Apply(KNmHejec client, string provider, params object[][] rows)
        {
            // ToArray<object> turns the rows into the object[] delta that the server walks item by
            // item; the error count is dropped, so callers check no failures here.
            client.AS_ApplyUpdates(provider, rows.ToArray<object>(), -1, out _, ref owner);
        }

        [Fact]
        public void ProgramLogin_AnswersTheServersCodeAndReportsAnUnreachableServer()
        {
            var client = new KNmHejec();
            client.Set_Appserver(server.Server, "KNmHejecWCF");
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "mala" }, out object dataOut, out string error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);

            var unreachable = new KNmHejec();
            unreachable.Set_Appserver("localhost:" + StandIn.FreePort(), "KNmHejecWCF");
            // Nothing listens on a fresh free port, and the test expects the call to still answer
            // 0, with dataOut set to 0 and the failure described in error rather than thrown.
            Assert.Equal(0, unreachable.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMExceptionWithItsText()
        {
            var client = new KNmHejec();
            client.Set_Appserver(server.Server, "KNmHejecWCF");
            // This client never called ProgramLogin, so the server's sign-in check faults, and the
            // test expects that text as the COMException message.
            Assert.Equal("Debe iniciar sesión", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void ApplyUpdatesThenGetRecords_FollowTheParamsAndCount()
        {
            var client = server.Client();
            // No delta item is rejected, so the server answers null, and the test expects
            // DBNull.Value in its place.
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("T3", new object[] { Row("a", "1"), Row("b", "2"), Row("c", "3") }, -1, out int errors, ref owner));
            Assert.Equal(0, errors);
            // "x" is not an object[], so it comes back as the single error, while Row("a", "9")
            // replaces row a in place under the same key.
            Assert.Equal(new object[] { "x" }, client.AS_ApplyUpdates("T3", new object[] { "x", Row("a", "9") }, -1, out errors, ref owner));
            Assert.Equal(1, errors);

            object pars = DBNull.Value;
            // DBNull.Value as Params, with a null CommandText, is expected to select every row and
            // to come back as ""; row a keeps its first position after the update.
            Assert.Equal(new object[] { Row("a", "9"), Row("b", "2"), Row("c", "3") }, client.AS_GetRecords("T3", -1, out int recs, 0, null, ref pars, ref owner));
            Assert.Equal(3, recs);
            Assert.Equal("", pars);
            pars = "b";
            Assert.Equal(new object[] { Row("b", "2") }, client.AS_GetRecords("T3", -1, out recs, 0, "", ref pars, ref owner));
            pars = new object[] { "c" };
            // A one-value array selects by that value, like the bare "b" above, and pars again
            // comes back as "".
            Assert.Equal(new object[] { Row("c", "3") }, client.AS_GetRecords("T3", -1, out recs, 0, "", ref pars, ref owner));
            Assert.Equal("", pars);
            pars = DBNull.Value;
            // Count 2 takes the first two rows in stored order: a and b, but not c.
            Assert.Equal(new object[] { Row("a", "9"), Row("b", "2") }, client.AS_GetRecords("T3", 2, out recs, 0, "", ref pars, ref owner));
            Assert.Equal(2, recs);
        }

        [Fact]
        public void DataRequestRowRequestGetParamsAndProviderNames_ReadTheProvidersRows()
        {
            var client = server.Client();
            Apply(client, "T4", Row("a", "1"), Row("b", "2"));
            // Rows come in stored order, a then b, not in the order asked for, and the unknown z
            // is left out.
            Assert.Equal(new object[] { Row("a", "1"), Row("b", "2") }, client.AS_DataRequest("T4", new object[] { "b", "a", "z" }));
            Assert.Empty((object[])client.AS_DataRequest("T4", DBNull.Value));
            // A bare string instead of an array is expected to fail on the server's cast, and that
            // exception's name leads the fault text.
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => client.AS_DataRequest("T4", "a")).Message);
            Assert.Equal(Row("b", "2"), client.AS_RowRequest("T4", "b", 0, ref owner));
            Assert.Null(client.AS_RowRequest("T4", "z", 0, ref owner));
            Assert.Equal(new object[] { "a", "b" }, client.AS_GetParams("T4", ref owner));
            // The provider list is shared by all tests, so only that it contains T4 is checked.
            Assert.Contains("T4", ((string)client.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void Execute_DeletesTheRowsAndReportsAnotherCommandsFault()
        {
            var client = server.Client();
            Apply(client, "T5", Row("a", "1"), Row("b", "2"), Row("c", "3"));
            object keys = new object[] { "a", "c" };
            // The lower-case command still passes because the server ignores case; a and c are
            // removed and only b is left.
            client.AS_Execute("T5", "delete", ref keys, ref owner);
            Assert.Equal(new object[] { "b" }, client.AS_GetParams("T5", ref owner));
            Assert.Equal("Comando no soportado: UPDATE", Assert.Throws<COMException>(() => client.AS_Execute("T5", "UPDATE", ref keys, ref owner)).Message);
        }

        [Fact]
        public void AsignaEmpresa_IsSeenByGeneric()
        {
            var client = server.Client();
            client.AsignaEmpresa(new object[] { "E1" });
            // The server answers the input's length, 2, and puts the signed-in user and the
            // company set just before in the same session ahead of the input.
            Assert.Equal(2, client.Generic(new object[] { "p", 5 }, out object dataOut));
            Assert.Equal(new object[] { "ana", "E1", "p", 5 }, dataOut);
            // DBNull.Value is expected to arrive as one empty string, so the count is 1 and ""
            // follows the user and the company.
            Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "E1", "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_AnswersTheServersClock()
        {
            // A one-minute window on each side allows for the time the call takes.
            Assert.InRange(server.Client().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void SalidasRmtAndProgramPaths_GoThroughTheProviders()
        {
            var client = server.Client();
            client.ActualizarSalidas("P8");
            object pars = "P8";
            // ActualizarSalidas stores the row {code, user} under SALIDAS, keyed by the program
            // code, so reading key P8 finds it.
            Assert.Equal(new object[] { Row("P8", "ana") }, client.AS_GetRecords("SALIDAS", -1, out _, 0, "", ref pars, ref owner));

            // GenerarRMT answers the RMT row count after storing, which is not fixed in advance,
            // so the test checks only that the new key R8b adds one.
            int rows = client.GenerarRMT(new object[] { "R8a", "x" });
            Assert.Equal(rows + 1, client.GenerarRMT(new object[] { "R8b", "y" }));

            Apply(client, "PROGRAMAS", Row("P8", "/bin/p8"));
            // Each program maps to the second value of its PROGRAMAS row, and P0, which has no
            // row, maps to "".
            client.BuscarPathProgramaArreglo(new object[] { "P8", "P0" }, "", "", "", out object paths);
            Assert.Equal(new object[] { "/bin/p8", "" }, paths);
        }

        [Fact]
        public void EjecutarSQL_AnswersASelectAndRefusesAnotherStatement()
        {
            var client = server.Client();
            Apply(client, "T9", Row("a", "1"));
            // The pattern ignores case, so a lower-case select * from T9 returns the provider's
            // rows with code 0.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "select * from T9" }, out object rows, out string error));
            Assert.Equal(new object[] { Row("a", "1") }, rows);
            Assert.Equal("", error);
            Assert.Equal(1, client.EjecutarSQL(new object[] { "DROP TABLE T9" }, out rows, out error));
            Assert.Equal("Sentencia no soportada: DROP TABLE T9", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            var client = server.Client();
            client.Dispose();
            // After Dispose, the next call is expected to fail with ObjectDisposedException named
            // in the COMException message.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => client.BuscarFechaServidor()).Message);
        }
    }

    /// <summary>
    /// Has its own StandIn because its restarts end the sessions and clear the rows that the other
    /// class's tests hold.
    /// </summary>
    public class ReconnectTests : IClassFixture<StandIn>
    {
        readonly StandIn server;

        public ReconnectTests(StandIn server) { this.server = server; }

        [Fact]
        public void AfterTheServerRestarts_RetryingCallsReconnectAndSignInAgain()
        {
            var client = server.Client();
            object owner = null, pars = DBNull.Value;
            // Restarting drops the session and every stored row; the server comes back with the
            // same password for ana.
            server.Restart("ana=secreto");
            // The first call after the restart is expected to fail with this text.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => client.Generic(DBNull.Value, out _)).Message);
            // The following read succeeds and is empty, since the new process holds no rows.
            Assert.Empty((object[])client.AS_GetRecords("T10", -1, out _, 0, "", ref pars, ref owner));
            // Generic needs a signed-in session, so an answer of 1 shows that the client signed in
            // again on the new channel.
            Assert.Equal(1, client.Generic(DBNull.Value, out _));

            // A delta or a statement that may have reached the server is not sent again: the caller
            // is told, and the next call runs on the new channel.
            server.Restart("ana=secreto");
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => client.AS_ApplyUpdates("T10", new object[] { new object[] { "a", "1" } }, -1, out _, ref owner)).Message);
            // The restart came before the delta was sent, so an empty T10 shows that the failed
            // delta was not sent again.
            Assert.Empty((object[])client.AS_GetRecords("T10", -1, out _, 0, "", ref pars, ref owner));
            server.Restart("ana=secreto");
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => client.EjecutarSQL(new object[] { "SELECT * FROM T10" }, out _, out _)).Message);
            // The same statement now runs on the new channel and answers 0.
            Assert.Equal(0, client.EjecutarSQL(new object[] { "SELECT * FROM T10" }, out _, out _));

            // With a changed password the renewed sign-in fails, and the test expects the login
            // error text as the read's fault.
            server.Restart("ana=otra");
            Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => client.AS_GetRecords("T10", -1, out _, 0, "", ref pars, ref owner)).Message);
        }
    }
}
