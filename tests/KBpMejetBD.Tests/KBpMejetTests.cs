/*
 * Runs KBpMejet against two in-process stub appservers on free loopback ports: one keeps idle
 * connections open and one closes them after 2 s, and both log to the shared g_log. Tests build
 * clients with Conectar (address only) or Ingresar (address plus an accepted login). They check
 * the values that come back through the ref/out signatures, or the lines the server logged.
 * SinRespuestaATiempo delays a reply by holding the log's lock, because the server writes its log
 * line before it builds each reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using AppServer;
using KBpMejetBD;
using Xunit;

namespace KBpMejetBD.Tests
{
    /// <summary>
    /// Cada prueba llama a KBpMejet como un cliente COM, contra el appserver de prueba en este proceso.
    /// </summary>
    public class KBpMejetTests
    {
        /// <summary>
        /// Declared before the two ports because static fields initialize in textual order, and
        /// Iniciar hands this writer to every session the servers open.
        /// </summary>
        private static readonly StringWriter g_log = new StringWriter();
        private static readonly int g_puerto = ServidorApp.Iniciar(0, 0, g_log);
        private static readonly int g_puertoInactivo = ServidorApp.Iniciar(0, 2, g_log);

        private static KBpMejet Conectar(int puerto)
        {
            var cliente = new KBpMejet();
            cliente.Set_Appserver("pruebas", "localhost:" + puerto);
            return cliente;
        }

        private static KBpMejet Ingresar(int puerto = 0)
        {
            KBpMejet cliente = Conectar(puerto == 0 ? g_puerto : puerto);
            object datos;
            string error;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            return cliente;
        }

        private static string Log()
        {
            // Server threads write and flush under a lock on this same writer, so reading under it
            // returns only whole lines.
            lock (g_log)
            {
                return g_log.ToString();
            }
        }

        /// <summary>
        /// La llamada espera 1 s en el cliente; el servidor la ejecuta pero no responde mientras el
        /// registro esta tomado. El cliente debe recibir la falla del tiempo agotado, sin repetirla.
        /// </summary>
        private static void SinRespuestaATiempo(KBpMejet cliente, Action llamada)
        {
            ((IContextChannel)typeof(KBpMejet).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente)).OperationTimeout = TimeSpan.FromSeconds(1);
            // Holding this lock blocks the server's Escribir, which runs after the operation and
            // before the reply is built, so the call runs but gets no answer. The Task and its 10
            // s Wait turn a hung call into a failed assert instead of a stuck test.
            lock (g_log)
            {
                Assert.True(Task.Run(() => Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(llamada).Message)).Wait(10000));
            }
        }

        #region "Llamadas"

        [Fact]
        public void ProgramLogin_Aceptado()
        {
            object datos;
            string error;
            Assert.Equal(0, Conectar(g_puerto).ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.Equal("", error);
        }

        [Fact]
        public void Generic_RetornaLosDatos()
        {
            object datos;
            Assert.Equal(2, Ingresar().Generic(new object[] { "a", 5 }, out datos));
            Assert.Equal(new object[] { "a", 5 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_CercaDeAhora()
        {
            Assert.InRange(Ingresar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Ingresar().ActualizarSalidas("NOM123");
            Assert.Contains("ActualizarSalidas ana {\"NOM123\"}", Log());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UnaRutaPorPrograma()
        {
            object datos;
            Ingresar().BuscarPathProgramaArreglo(new object[] { "NOM", "CNT" }, "/q", "A", "ana", out datos);
            Assert.Equal(new object[] { "NOM.exe /q", "CNT.exe /q" }, datos);
        }

        [Fact]
        public void GenerarRMT_CuentaLosDatos()
        {
            Assert.Equal(3, Ingresar().GenerarRMT(new object[] { "x", "y", "z" }));
        }

        [Fact]
        public void AsignaEmpresa_Y_EjecutarSQL()
        {
            KBpMejet cliente = Ingresar();
            cliente.AsignaEmpresa(new object[] { "07" });
            object datos;
            string error;
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // The stub answers with the statement, user, company and session number; only the
            // first three are compared because the session number depends on how many logins came
            // before.
            Assert.Equal(new object[] { "SELECT 1", "ana", "07" }, ((object[])datos)[..3]);
        }

        [Fact]
        public void AS_ApplyUpdates_Y_AS_GetRecords_GetProviderNames_GetParams()
        {
            KBpMejet cliente = Ingresar();
            object owner = null, parametros = new object[0];
            int errores, filas;
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("EMPLEADOS", new object[] { "Ana", "Luis", "Eva" }, 0, out errores, ref owner));
            // Count 2 takes the first two of the three rows sent. The stub's tables last for the
            // whole process and are shared by every session, so EMPLEADOS must get rows only from
            // this test for the count of 3 below to hold.
            Assert.Equal(new object[] { "Ana", "Luis" }, cliente.AS_GetRecords("EMPLEADOS", 2, out filas, 0, "", ref parametros, ref owner));
            Assert.Equal(2, filas);
            Assert.Equal("", parametros);
            Assert.Contains("EMPLEADOS", ((string)cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal(3, cliente.AS_GetParams("EMPLEADOS", ref owner));
        }

        [Fact]
        public void AS_RowRequest_DataRequest_Execute()
        {
            KBpMejet cliente = Ingresar();
            object owner = null, parametros = null;
            Assert.Equal("fila", cliente.AS_RowRequest("EMPLEADOS", "fila", 1, ref owner));
            Assert.Equal(new object[] { "d", 1 }, cliente.AS_DataRequest("EMPLEADOS", new object[] { "d", 1 }));
            cliente.AS_Execute("EMPLEADOS", "DELETE", ref parametros, ref owner);
            Assert.Equal("DELETE", parametros);
        }

        [Fact]
        public void Dispose_TerminaLaSesion()
        {
            KBpMejet cliente = Conectar(g_puerto);
            object datos;
            string error;
            cliente.ProgramLogin(new object[] { "eva", "clave" }, out datos, out error);
            cliente.Dispose();
            // The stub logs "cerrada por el cliente" only when it reads the framing end-of-session
            // record, so this shows Dispose closes the session and doesn't just drop the socket;
            // datos[1] is the session number from the login.
            Assert.Contains("Sesion " + ((object[])datos)[1] + " de eva terminada: cerrada por el cliente", Log());
        }

        #endregion

        #region "Reglas y errores"

        [Fact]
        public void ProgramLogin_RechazadoYSinServidor()
        {
            object datos;
            string error;
            Assert.Equal(1, Conectar(g_puerto).ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);

            // Opening and stopping a listener on port 0 gives a port that was free a moment ago,
            // so nothing answers there and the login can only fail to connect.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // The test expects the connection failure to come back as result 0, datos 0 and an
            // error text naming the port, not as an exception.
            Assert.Equal(0, Conectar(puerto).ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.Contains(puerto.ToString(), error);
        }

        [Fact]
        public void LlamadaSinLogin_LanzaLaFallaDelServidor()
        {
            object datos;
            string error;
            // The stub's Verificar throws a FaultException when no login was accepted; the client
            // is expected to raise it as a COMException carrying the fault text.
            var e = Assert.Throws<COMException>(() => Conectar(g_puerto).EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Contains("La sesion no ha iniciado", e.Message);
        }

        [Fact]
        public void SesionInactiva_ReconectaYRepiteElLogin()
        {
            object datos, owner = null, parametros = null;
            string error;
            KBpMejet rechazado = Ingresar(g_puertoInactivo);
            // This rejected login follows an accepted one on the same client, so it becomes the
            // most recent login that client sent.
            Assert.Equal(1, rechazado.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            KBpMejet execute = Ingresar(g_puertoInactivo), reconecta = Conectar(g_puertoInactivo);
            reconecta.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error);
            object sesion = ((object[])datos)[1];
            // 3.5 s exceeds the 2 s idle limit of g_puertoInactivo, so the server closes all three
            // connections and each client's next call meets a closed session.
            Thread.Sleep(3500);

            Assert.Equal(0, reconecta.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // A different session number shows a new connection with a repeated, accepted login,
            // because the stub numbers each accepted login from one counter shared by all
            // sessions.
            Assert.NotEqual(sesion, ((object[])datos)[3]);
            var e = Assert.Throws<COMException>(() => rechazado.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            // For this client the repeated login is the rejected one, so the call fails with that
            // login's own error text.
            Assert.Equal("Usuario o clave incorrectos", e.Message);
            Assert.Throws<COMException>(() => execute.AS_Execute("EMPLEADOS", "DELETE", ref parametros, ref owner));
        }

        [Fact]
        public void TiempoAgotado_NoRepiteLaLlamada()
        {
            KBpMejet cliente = Ingresar();
            object datos, owner = null;
            string error;
            int errores;
            SinRespuestaATiempo(cliente, () => cliente.AS_ApplyUpdates("TIEMPO", new object[] { "Ana" }, 0, out errores, ref owner));
            // AS_GetParams returns the stub's row count for the provider, so 1 shows the timed-out
            // AS_ApplyUpdates ran on the server exactly once and was not sent again.
            Assert.Equal(1, cliente.AS_GetParams("TIEMPO", ref owner));
            SinRespuestaATiempo(cliente, () => cliente.EjecutarSQL(new object[] { "DELETE FROM TIEMPO" }, out datos, out error));
        }

        [Fact]
        public void DBNull_SeEnviaComoTextoVacio()
        {
            KBpMejet cliente = Ingresar();
            object datos, owner = null, parametros = DBNull.Value;
            int filas;
            cliente.Generic(DBNull.Value, out datos);
            // Generic echoes its input, so {""} shows DBNull was sent as a one-element array
            // holding an empty string.
            Assert.Equal(new object[] { "" }, datos);
            cliente.AS_GetRecords("VACIO", -1, out filas, 0, null, ref parametros, ref owner);
            Assert.Equal("", parametros);
            // The server logs after the call, so ref and out values appear as the call left them.
            // RecsOut is 0 because VACIO has no rows, and the null CommandText arrives as "".
            // Params shows as {""}, and OwnerData is blank after the last comma because Texto
            // quotes only strings and prints null or DBNull as nothing.
            Assert.Contains("AS_GetRecords ana {\"VACIO\", -1, 0, 0, \"\", {\"\"}, }", Log());
        }

        #endregion
    }
}
