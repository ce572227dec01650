namespace KAcPrpicBD.Tests
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Xunit;

    public class KAcPrpicTests : IClassFixture<Servicio>
    {
        /// <summary>
        /// The tests expect a COMException's message to end with this text when a call that does
        /// not retry finds its session gone after a restart.
        /// </summary>
        private const string SesionPerdida = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly Servicio servicio;
        private object owner = null;

        public KAcPrpicTests(Servicio servicio)
        {
            this.servicio = servicio;
        }

        /// <summary>
        /// Sends the statement followed by its positional values and asserts a 0 result with an
        /// empty error. A select gives object[] rows; a statement without columns gives [rows
        /// affected].
        /// </summary>
        internal static object[] Sql(KAcPrpic kactus, params object[] sqlYValores)
        {
            Assert.Equal(0, kactus.EjecutarSQL(sqlYValores, out var filas, out var error));
            Assert.Equal("", error);
            return (object[])filas;
        }

        #region Un test por trabajo
        [Fact]
        public void Dispose_cierra_el_canal_y_una_llamada_posterior_falla()
        {
            var kactus = servicio.Conecta();
            kactus.Dispose();
            // After Dispose the failure surfaces as a COMException, not as a WCF exception.
            Assert.Throws<COMException>(() => kactus.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLogin_devuelve_0_y_el_usuario()
        {
            var kactus = new KAcPrpic();
            kactus.Set_Appserver("localhost", servicio.Puerto);
            // The service checks only that both strings are non-empty and echoes the user back as
            // the one output value.
            Assert.Equal(0, kactus.ProgramLogin(new object[] { "ana", "clave" }, out var salida, out _));
            Assert.Equal(new object[] { "ana" }, salida);
        }

        [Fact]
        public void EjecutarSQL_crea_inserta_con_valores_y_lee()
        {
            var kactus = servicio.Conecta();
            Sql(kactus, "create table sql_t(a, b)");
            // The insert has no result columns, so the output is [1], the rows affected, as an
            // int. The select below gives the 7 back as 7L because SQLite returns integers as
            // long.
            Assert.Equal(new object[] { 1 }, Sql(kactus, "insert into sql_t values(?, ?)", 7, "siete"));
            Assert.Equal(new object[] { 7L, "siete" }, Sql(kactus, "select * from sql_t")[0]);
        }

        [Fact]
        public void AS_ApplyUpdates_y_AS_GetRecords_escriben_y_leen_filas()
        {
            var kactus = servicio.Conecta();
            Sql(kactus, "create table reg_t(id, nombre)");
            var delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // The service returns null when every row applies, and the test expects DBNull.Value
            // at this end.
            Assert.Equal(DBNull.Value, kactus.AS_ApplyUpdates("reg_t", delta, -1, out var errores, ref owner));
            Assert.Equal(0, errores);
            object parametros = DBNull.Value;
            // With an empty CommandText the whole table is read by its name, and a Count of -1
            // means no limit. The call below with Count 1 stops after one row.
            var filas = (object[])kactus.AS_GetRecords("reg_t", -1, out var leidas, 0, "", ref parametros, ref owner);
            Assert.Equal(2, leidas);
            Assert.Equal(new object[] { 2L, "dos" }, filas[1]);
            kactus.AS_GetRecords("reg_t", 1, out leidas, 0, "", ref parametros, ref owner);
            Assert.Equal(1, leidas);
        }

        [Fact]
        public void AS_GetProviderNames_AS_GetParams_y_AS_RowRequest_describen_la_tabla()
        {
            var kactus = servicio.Conecta();
            Sql(kactus, "create table prov_t(clave, valor)");
            Sql(kactus, "insert into prov_t values(1, 'a'), (2, 'b')");
            // The names travel as one comma-separated string.
            Assert.Contains("prov_t", ((string)kactus.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "clave", "valor" }, kactus.AS_GetParams("prov_t", ref owner));
            // The row is looked up by the first column, clave, so 2 finds (2, 'b').
            Assert.Equal(new object[] { 2L, "b" }, kactus.AS_RowRequest("prov_t", 2, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest_devuelve_los_datos()
        {
            var kactus = servicio.Conecta();
            Assert.Equal(new object[] { "x", 3 }, kactus.AS_DataRequest("cualquiera", new object[] { "x", 3 }));
        }

        [Fact]
        public void AS_Execute_cambia_filas_y_devuelve_la_cuenta_en_Params()
        {
            var kactus = servicio.Conecta();
            Sql(kactus, "create table exe_t(a)");
            Sql(kactus, "insert into exe_t values(1), (2), (3)");
            object parametros = new object[] { 1 };
            // Rows 2 and 3 match a > 1, so Params comes back holding 2, the count of rows
            // affected.
            kactus.AS_Execute("exe_t", "update exe_t set a = 0 where a > ?", ref parametros, ref owner);
            Assert.Equal(2, parametros);
            Assert.Equal(2, Sql(kactus, "select * from exe_t where a = 0").Length);
        }

        [Fact]
        public void AsignaEmpresa_y_Generic_devuelven_usuario_y_empresa()
        {
            var kactus = servicio.Conecta();
            kactus.AsignaEmpresa(new object[] { "ACME" });
            // Generic returns the input's length and prefixes the output with the session's user,
            // "ana" from Conecta, and the company just assigned.
            Assert.Equal(1, kactus.Generic(new object[] { "dato" }, out var salida));
            Assert.Equal(new object[] { "ana", "ACME", "dato" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_da_la_fecha_actual()
        {
            // The service runs on this machine, so a one-minute margin covers the call's delay.
            Assert.InRange(servicio.Conecta().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_registra_la_salida_del_programa()
        {
            var kactus = servicio.Conecta();
            kactus.ActualizarSalidas("NOM001");
            // The first call creates SALIDAS; each row records the program code and the logged-in
            // user.
            Assert.Contains(Sql(kactus, "select PROGRAMA, USUARIO from SALIDAS"), f => ((object[])f).SequenceEqual(new object[] { "NOM001", "ana" }));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_da_una_ruta_por_programa()
        {
            servicio.Conecta().BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "", "", out var rutas);
            Assert.Collection((object[])rutas, r => Assert.EndsWith("NOM001.exe", (string)r), r => Assert.EndsWith("NOM002.exe", (string)r));
        }

        [Fact]
        public void GenerarRMT_cuenta_los_datos()
        {
            Assert.Equal(3, servicio.Conecta().GenerarRMT(new object[] { 1, 2, 3 }));
        }
        #endregion

        #region Reglas y errores
        [Fact]
        public void Los_argumentos_DBNull_escalares_y_arreglos_llegan_como_arreglo()
        {
            var kactus = servicio.Conecta();
            Sql(kactus, "create table arg_t(id)");
            Sql(kactus, "insert into arg_t values(1), (2)");
            object parametros = DBNull.Value;
            // DBNull Params and a null CommandText also read the whole table.
            Assert.Equal(2, ((object[])kactus.AS_GetRecords("arg_t", -1, out _, 0, null, ref parametros, ref owner)).Length);
            parametros = 2;
            // A scalar Params of 2 is sent as a one-element array to fill the single '?'. After
            // the call the test expects Params to read "".
            kactus.AS_GetRecords("arg_t", -1, out var leidas, 0, "select * from arg_t where id = ?", ref parametros, ref owner);
            Assert.Equal(1, leidas);
            Assert.Equal("", parametros);
            parametros = new object[] { 1, 2 };
            kactus.AS_GetRecords("arg_t", -1, out leidas, 0, "select * from arg_t where id >= ? and id <= ?", ref parametros, ref owner);
            Assert.Equal(2, leidas);
            // A DBNull argument arrives at the service as [""], which AS_DataRequest hands
            // straight back.
            Assert.Equal(new object[] { "" }, kactus.AS_DataRequest("arg_t", DBNull.Value));
            kactus.Generic(DBNull.Value, out var salida);
            // This session never called AsignaEmpresa, so the company slot is null.
            Assert.Equal(new object[] { "ana", null, "" }, salida);
        }

        [Fact]
        public void Los_fallos_del_servicio_llegan_como_COMException()
        {
            var kactus = servicio.Conecta();
            object parametros = DBNull.Value;
            // The SqliteException thrown inside the service returns as a fault, and the test
            // expects a COMException that carries its message.
            var falta = Assert.Throws<COMException>(() => kactus.AS_GetRecords("no_existe", -1, out _, 0, "", ref parametros, ref owner));
            Assert.Contains("no such table", falta.Message);
            parametros = new object[0];
            Assert.Contains("syntax error", Assert.Throws<COMException>(() => kactus.AS_Execute("x", "selec mal", ref parametros, ref owner)).Message);
            // EjecutarSQL does not throw here: the service catches the SqliteException itself and
            // returns 1 with the message.
            Assert.Equal(1, kactus.EjecutarSQL(new object[] { "selec mal" }, out _, out var error));
            Assert.Contains("syntax error", error);

            var sinSesion = new KAcPrpic();
            sinSesion.Set_Appserver("localhost", servicio.Puerto);
            // An empty password is rejected, so no session is set. Every later call faults with
            // the service's message naming ProgramLogin.
            Assert.Equal(1, sinSesion.ProgramLogin(new object[] { "ana", "" }, out _, out error));
            Assert.NotEmpty(error);
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => sinSesion.GenerarRMT(new object[0])).Message);
        }

        [Fact]
        public void Tras_perder_la_conexion_EjecutarSQL_y_AS_GetRecords_reconectan_y_entran_de_nuevo()
        {
            var kactus = servicio.Conecta();
            // After the restart the old channel is dead and the new service has no session for it.
            // The test expects EjecutarSQL to reconnect, log in again and still return its row.
            servicio.Reinicia();
            Assert.Equal(new object[] { 1L }, Sql(kactus, "select 1")[0]);
            servicio.Reinicia();
            object parametros = new object[0];
            // ProviderName may be empty because a CommandText is given.
            kactus.AS_GetRecords("", -1, out var leidas, 0, "select 2", ref parametros, ref owner);
            Assert.Equal(1, leidas);
        }

        [Fact]
        public void Tras_perder_la_conexion_Generic_y_AS_Execute_fallan_sin_reintentar()
        {
            var kactus = servicio.Conecta();
            servicio.Reinicia();
            // These two calls are expected to throw rather than reconnect, so a lost session shows
            // up as SesionPerdida.
            Assert.EndsWith(SesionPerdida, Assert.Throws<COMException>(() => kactus.Generic(new object[0], out _)).Message);
            object parametros = new object[0];
            Assert.Throws<COMException>(() => kactus.AS_Execute("", "select 1", ref parametros, ref owner));
        }

        [Fact]
        public void Si_el_login_repetido_falla_la_llamada_lanza_su_error()
        {
            var kactus = servicio.Conecta();
            // The failed login's arguments are the last ones given. The test expects the
            // reconnection after the restart to reuse them and throw that login's error message.
            Assert.Equal(1, kactus.ProgramLogin(new object[] { "ana", "" }, out _, out var error));
            servicio.Reinicia();
            Assert.Equal(error, Assert.Throws<COMException>(() => kactus.EjecutarSQL(new object[] { "select 1" }, out _, out _)).Message);
        }
        #endregion
    }

    /// <summary>
    /// On a service of its own: under Mono a new connection made right after a call of this
    /// process timed out may wait out the one-minute open timeout.
    /// </summary>
    public class KAcPrpicTimeoutTests : IClassFixture<Servicio>
    {
        private readonly Servicio servicio;

        public KAcPrpicTimeoutTests(Servicio servicio)
        {
            this.servicio = servicio;
        }

        private KAcPrpic ConectaConTimeoutCorto()
        {
            var kactus = servicio.Conecta();
            ((IContextChannel)typeof(KAcPrpic).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kactus)).OperationTimeout = TimeSpan.FromMilliseconds(500);
            return kactus;
        }

        [Fact]
        public async Task Tras_un_timeout_EjecutarSQL_y_AS_ApplyUpdates_no_repiten_el_cambio()
        {
            var kactus = servicio.Conecta();
            var otra = servicio.Conecta();
            var sql = ConectaConTimeoutCorto();
            var delta = ConectaConTimeoutCorto();
            KAcPrpicTests.Sql(kactus, "create table lento_t(a)");
            // The other session holds the service's database for seconds, so both calls time out
            // after the service has received them, and it runs them once the database is free.
            var ocupada = Task.Run(() => KAcPrpicTests.Sql(otra, "with recursive c(x) as (select 1 union all select x + 1 from c where x < 20000000) select count(*) from c"));
            // Gives the long query 300 ms to reach the service and take the lock before the two
            // timed calls are sent.
            Thread.Sleep(300);
            // The call times out on the client, but the service already holds the insert and runs
            // it once the lock is free. The test expects KAcPrpic not to send it again.
            Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "insert into lento_t values(1)" }, out _, out _));
            object owner = null;
            Assert.Throws<COMException>(() => delta.AS_ApplyUpdates("lento_t", new object[] { new object[] { 2 } }, -1, out _, ref owner));
            await ocupada;
            // Lets the service finish the two queued changes before the table is read.
            Thread.Sleep(300);
            // Each value appears exactly once, so neither change was repeated after its timeout.
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, KAcPrpicTests.Sql(kactus, "select * from lento_t order by a"));
        }
    }
}
