/*
 * Each test drives KGnAppla against an AppServer host opened inside the test process, so calls and
 * the server's console output share one process. xUnit builds a new instance of the class for
 * every test: the constructor picks a free loopback port and opens the host, and Dispose aborts
 * it. Conectar, Guardar and Leer wrap the calls the way the desktop client makes them. Reiniciar
 * restarts the host on the same port to check which calls recover. The assertions match what
 * ServidorAplicaciones computes from its input.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KGnApplaBD;
using Xunit;

namespace KGnApplaBD.Tests
{
    /// <summary>
    /// Cada prueba abre el servidor sustituto en un puerto libre y llama a KGnAppla como el cliente
    /// de escritorio. Los registros de los proveedores son comunes al proceso: cada prueba usa los suyos.
    /// </summary>
    public class KGnApplaTests : IDisposable
    {
        /// <summary>
        /// This must be the same name for Abrir and Set_Appserver, or the client's endpoint will
        /// not match the host's.
        /// </summary>
        private const string Servicio = "KGnApplaWCF";
        /// <summary>
        /// This ends in "/" so that combining it with Servicio as a relative Uri appends the name
        /// instead of replacing the last path segment.
        /// </summary>
        private readonly string gStDireccion;
        private ServiceHost gHost;

        public KGnApplaTests()
        {
            // Port 0 makes the system pick a free port; the listener is stopped again only to free
            // that port for the host.
            var lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            gStDireccion = "net.tcp://localhost:" + ((IPEndPoint)lListener.LocalEndpoint).Port + "/";
            lListener.Stop();
            // Abrir returns only after host.Open, so the endpoint is already listening when the
            // first test call runs.
            gHost = AppServer.Program.Abrir(gStDireccion, Servicio);
        }

        public void Dispose()
        {
            // Abort ends open sessions at once, without waiting for clients that were never
            // disposed.
            gHost.Abort();
        }

        /// <summary>
        /// Set_Appserver y ProgramLogin, como el cliente de escritorio.
        /// </summary>
        private KGnAppla Conectar(string pStClave = "clave")
        {
            var lAppla = new KGnAppla();
            lAppla.Set_Appserver(gStDireccion, Servicio);
            object lObjSalida;
            string lStError;
            // The login result is ignored; with an empty password the server answers 1 and this
            // session stays without login, which UnaReconexionSinLoginDaElErrorDelLogin relies on.
            lAppla.ProgramLogin(new object[] { "ana", pStClave }, out lObjSalida, out lStError);
            return lAppla;
        }

        /// <summary>
        /// El servidor cae y vuelve a abrir en el mismo puerto; las sesiones abiertas se pierden.
        /// </summary>
        private void Reiniciar()
        {
            // Aborting drops every server session, but the static provider records survive because
            // the process stays the same.
            gHost.Abort();
            gHost = AppServer.Program.Abrir(gStDireccion, Servicio);
        }

        /// <summary>
        /// Lo que el servidor imprime durante la acción.
        /// </summary>
        private static string Salida(Action pAccion)
        {
            // This works because the server prints from Registrar in this same process before it
            // replies, so the line is written by the time pAccion returns.
            TextWriter lOriginal = Console.Out;
            var lSalida = new StringWriter();
            Console.SetOut(lSalida);
            try
            {
                pAccion();
            }
            finally
            {
                // Console.SetOut is process-wide, so the writer is restored even when the call
                // throws.
                Console.SetOut(lOriginal);
            }
            return lSalida.ToString();
        }

        private static object Leer(KGnAppla pAppla, string pStProveedor, object pParams, int pIntCantidad, out int pIntRegistros, out object pParamsDespues)
        {
            object lObjOwnerData = null;
            // This starts with the caller's value so the caller can see what KGnAppla writes back
            // to the ref argument, for example { "" } for DBNull.Value at 432.
            pParamsDespues = pParams;
            return pAppla.AS_GetRecords(pStProveedor, pIntCantidad, out pIntRegistros, 0, null, ref pParamsDespues, ref lObjOwnerData);
        }

        private static object Guardar(KGnAppla pAppla, string pStProveedor, string pStRegistro, out int pIntErrores)
        {
            object lObjOwnerData = null;
            return pAppla.AS_ApplyUpdates(pStProveedor, pStRegistro, 0, out pIntErrores, ref lObjOwnerData);
        }

        [Fact]
        public void ProgramLoginDevuelveElUsuarioOElError()
        {
            var lAppla = new KGnAppla();
            lAppla.Set_Appserver(gStDireccion, Servicio);
            object lObjSalida;
            string lStError;

            Assert.Equal(0, lAppla.ProgramLogin(new object[] { "ana", "clave" }, out lObjSalida, out lStError));
            Assert.Equal(new object[] { "ana" }, lObjSalida);
            Assert.Equal(1, lAppla.ProgramLogin(new object[] { "ana", "" }, out lObjSalida, out lStError));
            Assert.Equal("Usuario o clave vacíos", lStError);
        }

        [Fact]
        public void AS_ApplyUpdatesGuardaYAS_GetRecordsLee()
        {
            using (KGnAppla lAppla = Conectar())
            {
                int lIntErrores, lIntRegistros;
                object lParams;
                foreach (string lStRegistro in new[] { "E01 Ana", "E02 Luis", "E03 Ana María" })
                {
                    // The server's AS_ApplyUpdates returns null, so this expects KGnAppla to hand
                    // back DBNull.Value instead.
                    Assert.Equal(DBNull.Value, Guardar(lAppla, "Lectura", lStRegistro, out lIntErrores));
                    Assert.Equal(0, lIntErrores);
                }

                // Count -1 skips Take, and the records come back in insertion order joined by
                // "\n". The parameter arrives as { "" }, and every text contains "", so all three
                // records pass the filter.
                Assert.Equal("E01 Ana\nE02 Luis\nE03 Ana María", Leer(lAppla, "Lectura", DBNull.Value, -1, out lIntRegistros, out lParams));
                Assert.Equal(3, lIntRegistros);
                Assert.Equal(new object[] { "" }, lParams);
                // The filter keeps records that contain every parameter: "E01 Ana" and "E03 Ana
                // María" contain "Ana", but "E02 Luis" does not.
                Assert.Equal("E01 Ana\nE03 Ana María", Leer(lAppla, "Lectura", "Ana", -1, out lIntRegistros, out lParams));
                Assert.Equal("E01 Ana", Leer(lAppla, "Lectura", DBNull.Value, 1, out lIntRegistros, out lParams));
                Assert.Equal(1, lIntRegistros);
            }
        }

        [Fact]
        public void LasOtrasLlamadasDelProveedorLleganAlServidor()
        {
            using (KGnAppla lAppla = Conectar())
            {
                int lIntErrores;
                Guardar(lAppla, "Otras", "R1 uno", out lIntErrores);
                Guardar(lAppla, "Otras", "R2 dos", out lIntErrores);
                object lObjOwnerData = null;
                object lParams = "";

                // The server joins the array it receives, so DBNull.Value, sent as { "" }, gives
                // an empty text, while { "a", "b" } gives "a\nb".
                Assert.Equal("", lAppla.AS_DataRequest("Otras", DBNull.Value));
                Assert.Equal("a\nb", lAppla.AS_DataRequest("Otras", new object[] { "a", "b" }));
                Assert.Equal("R2 dos", lAppla.AS_RowRequest("Otras", "R2", 0, ref lObjOwnerData));
                // The server's AS_GetParams returns the record count of the provider, here the two
                // saved above.
                Assert.Equal(2, lAppla.AS_GetParams("Otras", ref lObjOwnerData));
                // Provider names are shared across tests, so this checks only for membership after
                // splitting on "\n".
                Assert.Contains("Otras", ((string)lAppla.AS_GetProviderNames()).Split('\n'));
                // AS_Execute returns nothing, so the test reads the line the server prints. Params
                // and OwnerData follow DELETE in that line, so only the prefix is compared.
                Assert.Contains("AS_Execute(Otras, DELETE",
                    Salida(() => lAppla.AS_Execute("Otras", "DELETE", ref lParams, ref lObjOwnerData)));
            }
        }

        [Fact]
        public void GenericEnviaDBNullComoCadenaVacia()
        {
            using (KGnAppla lAppla = Conectar())
            {
                object lObjSalida;
                // The server's Generic echoes its input, so the echoed array shows how KGnAppla
                // sent the argument.
                Assert.Equal(0, lAppla.Generic(DBNull.Value, out lObjSalida));
                Assert.Equal(new object[] { "" }, lObjSalida);
                lAppla.Generic(new object[] { "a", 1 }, out lObjSalida);
                Assert.Equal(new object[] { "a", 1 }, lObjSalida);
            }
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaFechaDelServidor()
        {
            using (KGnAppla lAppla = Conectar())
            {
                // Client and server share the same clock, so a one-minute window on each side is
                // enough.
                Assert.InRange(lAppla.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresaLleganAlServidor()
        {
            using (KGnAppla lAppla = Conectar())
            {
                // Registrar prints name(args), and Texto writes an array argument in braces, which
                // gives {E01}.
                Assert.Contains("ActualizarSalidas(P01)", Salida(() => lAppla.ActualizarSalidas("P01")));
                Assert.Contains("AsignaEmpresa({E01})", Salida(() => lAppla.AsignaEmpresa(new object[] { "E01" })));
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloYGenerarRMT()
        {
            using (KGnAppla lAppla = Conectar())
            {
                object lObjSalida;
                // The server appends the three strings to the array it receives, and GenerarRMT
                // returns the array length, 3.
                lAppla.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "ruta", "A", "U01", out lObjSalida);
                Assert.Equal(new object[] { "NOMINA", "ruta", "A", "U01" }, lObjSalida);
                Assert.Equal(3, lAppla.GenerarRMT(new object[] { "E01", "E02", "E03" }));
            }
        }

        [Fact]
        public void EjecutarSQLDevuelveElResultadoOElError()
        {
            using (KGnAppla lAppla = Conectar())
            {
                object lObjSalida;
                string lStError;
                Assert.Equal(0, lAppla.EjecutarSQL(new object[] { "SELECT 1" }, out lObjSalida, out lStError));
                Assert.Equal(new object[] { "SELECT 1" }, lObjSalida);
                // An empty first element makes the server return 1 with this message and an empty
                // output array.
                Assert.Equal(1, lAppla.EjecutarSQL(new object[] { "" }, out lObjSalida, out lStError));
                Assert.Equal("Sentencia vacía", lStError);
            }
        }

        [Fact]
        public void UnaLlamadaSinSesionDaElTextoDelServidor()
        {
            var lAppla = new KGnAppla();
            lAppla.Set_Appserver(gStDireccion, Servicio);
            object lObjSalida;
            // Without ProgramLogin the server throws a FaultException; the test expects its text
            // to arrive as the message of a COMException.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => lAppla.Generic(DBNull.Value, out lObjSalida)).Message);
        }

        [Fact]
        public void TrasReiniciarElServidorAlgunasLlamadasReconectanYOtrasFallan()
        {
            // All five clients log in before the restart, so each one holds a session that
            // Reiniciar then discards.
            KGnAppla lLector = Conectar(), lEscritor = Conectar(), lSql = Conectar(), lGenerico = Conectar(), lExecute = Conectar();
            Reiniciar();
            int lIntErrores, lIntRegistros;
            object lParams, lObjSalida;
            string lStError;

            // After the restart the test expects AS_ApplyUpdates, AS_GetRecords and EjecutarSQL to
            // succeed again, while Generic and AS_Execute throw a COMException.
            Assert.Equal(DBNull.Value, Guardar(lEscritor, "Reinicio", "R1", out lIntErrores));
            Assert.Equal("R1", Leer(lLector, "Reinicio", DBNull.Value, -1, out lIntRegistros, out lParams));
            Assert.Equal(0, lSql.EjecutarSQL(new object[] { "SELECT 1" }, out lObjSalida, out lStError));
            Assert.Throws<COMException>(() => lGenerico.Generic(DBNull.Value, out lObjSalida));
            object lObjOwnerData = null;
            Assert.Throws<COMException>(() => lExecute.AS_Execute("Reinicio", "DELETE", ref lParams, ref lObjOwnerData));
        }

        [Fact]
        public void UnaReconexionSinLoginDaElErrorDelLogin()
        {
            // The login fails because of the empty password. After the restart the read is
            // expected to fail with the login's error text, not with "Sesión no iniciada".
            KGnAppla lAppla = Conectar("");
            Reiniciar();
            int lIntRegistros;
            object lParams;
            Assert.Equal("Usuario o clave vacíos",
                Assert.Throws<COMException>(() => Leer(lAppla, "Reinicio", DBNull.Value, -1, out lIntRegistros, out lParams)).Message);
        }

        [Fact]
        public void TrasDisposeLasLlamadasFallan()
        {
            KGnAppla lAppla = Conectar();
            // After Dispose, any call, even one without arguments, is expected to throw a
            // COMException.
            lAppla.Dispose();
            Assert.Throws<COMException>(() => lAppla.BuscarFechaServidor());
        }
    }
}
