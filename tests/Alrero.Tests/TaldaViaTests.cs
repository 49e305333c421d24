/*
 * Integration tests that call the TaldaVia service class directly, and once through a hosted SOAP
 * endpoint, against the MySQL database. The constructor inserts a fresh chain of rows for each
 * test, named with new GUIDs so that rows left by other tests never match, then logs in to get a
 * session. Insert and Scalar open their own connection for each statement and bind values through
 * Record.Command. Scalar also runs UPDATEs that put tokens into states the service must react to.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text;
using Alrero.Exceptions;
using Alrero.TaldaVia.Entities;
using Alrero.TaldaVia.Interfaces;
using MySql.Data.MySqlClient;
using Xunit;

// The service shares one database connection, as it does when hosted.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alrero.Tests
{
    /// <summary>
    /// Each test makes its own client, user, vehicle, device, chip and last point in the database
    /// that db/setup.sh creates, and logs in.
    /// </summary>
    public class TaldaViaTests
    {
        /// <summary>
        /// Every session carries this address, and a token presented from any other address is
        /// refused.
        /// </summary>
        private const string Ip = "127.0.0.1";
        /// <summary>
        /// Called in process, so its exceptions reach the tests directly rather than as SOAP
        /// faults.
        /// </summary>
        private readonly TaldaVia.ServiceNET.TaldaVia service = new TaldaVia.ServiceNET.TaldaVia();
        /// <summary>
        /// Fresh for each test, because xUnit builds a new instance per test and the database keeps
        /// rows between runs.
        /// </summary>
        private readonly string userName = "u" + Guid.NewGuid().ToString("N");
        private readonly string codigo = "C" + Guid.NewGuid().ToString("N");
        private readonly int entidadId, clienteId, userId, vehiculoId, equipoVehiculoId, chipId;
        private readonly SessionInformation session;

        public TaldaViaTests()
        {
            // Order matters, because each row refers to the auto-increment id returned for a row
            // inserted before it.
            entidadId = Insert("entidad", new { nya = "Ana Perez", activo = true });
            clienteId = Insert("cliente", new { entidad_id = entidadId, cuit = "20-123" });
            // The stored password is the SHA-1 hex of the salt followed by the plain text, so "pw"
            // is the password that logs in.
            userId = Insert("sf_guard_user", new { username = userName, salt = "salt", password = Sha1("saltpw"), cliente_id = clienteId });
            vehiculoId = Insert("vehiculo", new { cliente_id = clienteId, codigo, chapa = "AB123" });
            // A retired device dated yesterday, so lookups for the current device have to pass
            // over it.
            Insert("equipo_vehiculo", new { vehiculo_id = vehiculoId, serie = "old", fechabaja = DateTime.Now.AddDays(-1) });
            equipoVehiculoId = Insert("equipo_vehiculo", new { vehiculo_id = vehiculoId, serie = "current" });
            chipId = Insert("chip", new { equipo_vehiculo_id = equipoVehiculoId, numero = "555-1234", costo_fijo = 10.5m });
            int puntoId = Insert("punto", new { latitud = -34.6, longitud = -58.4, lat2string = "-34.6", lng2string = "-58.4" });
            Insert("ultimo_punto", new { equipo_vehiculo_id = equipoVehiculoId, punto_id = puntoId, velocidad = 42.0 });
            // This login already writes one token row for the user, and later counts include it.
            session = new SessionInformation { TokenGuid = service.Login(userName, "pw", Ip).TokenGuid, IPAddress = Ip };
        }

        [Fact]
        public void LoginAnswersEachCaseAndWritesEveryTry()
        {
            LoginResult ok = service.Login(userName, "pw", Ip);
            Assert.Equal((short)SessionResult.Ok, ok.ErrorCode);
            Assert.NotEqual(Guid.Empty, ok.TokenGuid);
            Assert.Equal(20, ok.Timeout);

            LoginResult bad = service.Login(userName, "wrong", Ip);
            Assert.Equal((short)SessionResult.Failed, bad.ErrorCode);
            Assert.Equal("Invalid Password", bad.ErrorMessage);

            LoginResult unknown = service.Login("nobody-" + userName, "pw", Ip);
            Assert.Equal((short)SessionResult.InvalidUserName, unknown.ErrorCode);
            Assert.Equal("Invalid UserName", unknown.ErrorMessage);

            // Three rows: the constructor's login, the successful one and the wrong password. The
            // unknown user name's try does not carry this userId.
            Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM token WHERE user_id = @p0", userId));
            // The newest row by id is the wrong-password try, recorded as INVALID_PASSWORD.
            Assert.Equal("INVALID_PASSWORD", Scalar("SELECT result FROM token WHERE user_id = @p0 ORDER BY id DESC LIMIT 1", userId));
        }

        [Fact]
        public void AccountLocksAfterTheConfiguredFailedTries()
        {
            // Three wrong passwords block the account, so even the right password afterwards gets
            // Blocked and no token.
            for (int i = 0; i < 3; i++)
            {
                service.Login(userName, "wrong", Ip);
            }
            LoginResult locked = service.Login(userName, "pw", Ip);

            Assert.Equal((short)SessionResult.Blocked, locked.ErrorCode);
            Assert.Equal("Account Locked", locked.ErrorMessage);
            Assert.Equal(Guid.Empty, locked.TokenGuid);
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            service.Logout(session);

            Assert.Throws<InvalidSessionException>(() => service.GetSfGuardUser(session));
        }

        [Fact]
        public void BadTokensAreRefused()
        {
            var unknown = new SessionInformation { TokenGuid = Guid.NewGuid(), IPAddress = Ip };
            var otherIp = new SessionInformation { TokenGuid = session.TokenGuid, IPAddress = "127.0.0.2" };
            var expired = new SessionInformation { TokenGuid = service.Login(userName, "pw", Ip).TokenGuid, IPAddress = Ip };
            // Moving date_thru a minute into the past expires this token. The guid is bound in its
            // string form.
            Scalar("UPDATE token SET date_thru = @p0 WHERE token_guid = @p1", DateTime.Now.AddMinutes(-1), expired.TokenGuid.ToString());

            Assert.Throws<InvalidSessionException>(() => service.GetSfGuardUser(unknown));
            Assert.Throws<InvalidSessionException>(() => service.GetSfGuardUser(otherIp));
            Assert.Throws<InvalidSessionException>(() => service.GetSfGuardUser(expired));
        }

        [Fact]
        public void TokenPastHalfItsLifeIsExtended()
        {
            string guid = session.TokenGuid.ToString();
            // With 5 of the 20 minutes left, the token is past half its life, so the next call
            // renews it to about 20 minutes from now. The range allows a minute either way.
            Scalar("UPDATE token SET date_thru = @p0 WHERE token_guid = @p1", DateTime.Now.AddMinutes(5), guid);
            service.GetSfGuardUser(session);

            var thru = (DateTime)Scalar("SELECT date_thru FROM token WHERE token_guid = @p0", guid);
            Assert.InRange(thru, DateTime.Now.AddMinutes(19), DateTime.Now.AddMinutes(21));
        }

        [Fact]
        public void GetSfGuardUserReturnsTheLoggedInUser()
        {
            SFGuardUser user = service.GetSfGuardUser(session);

            Assert.Equal(userId, user.Id);
            Assert.Equal(userName, user.UserName);
            Assert.Equal(clienteId, user.ClienteID);
        }

        [Fact]
        public void GetUltimoPuntoReturnsTheDevicesLastPoint()
        {
            UltimoPunto punto = service.GetUltimoPunto(equipoVehiculoId, session);

            Assert.Equal(equipoVehiculoId, punto.EquipoVehiculoId);
            Assert.Equal(-34.6, punto.Latitud);
            Assert.Equal("-58.4", punto.Lng2string);
            Assert.Equal(42.0, punto.Velocidad);
        }

        [Fact]
        public void GetUltimoPuntoByVehiculoCodigoFindsTheUsersVehicle()
        {
            // A second client, with a vehicle under the same codigo, its own device and a point.
            int otherCliente = Insert("cliente", new { cuit = "other" });
            int otherVehiculo = Insert("vehiculo", new { cliente_id = otherCliente, codigo });
            int otherEquipo = Insert("equipo_vehiculo", new { vehiculo_id = otherVehiculo });
            Insert("ultimo_punto", new { equipo_vehiculo_id = otherEquipo, punto_id = Insert("punto", new { latitud = 1.0 }) });

            // Asking under the other client still yields this user's device, so the lookup follows
            // the logged-in user's client rather than clienteId.
            UltimoPunto punto = service.GetUltimoPuntoByVehiculoCodigo(codigo, otherCliente, session);

            Assert.Equal(equipoVehiculoId, punto.EquipoVehiculoId);
            Assert.Equal("current", punto.EquipoVehiculo.Serie);
            Assert.Equal(vehiculoId, punto.EquipoVehiculo.Vehiculo.Id);
        }

        [Fact]
        public void GetUltimosPuntosJoinsEveryPart()
        {
            // Filtered by id because the table also holds rows from other tests.
            UltimoPunto punto = service.GetUltimosPuntos(session).Items.Single(p => p.EquipoVehiculoId == equipoVehiculoId);

            Assert.Equal("current", punto.EquipoVehiculo.Serie);
            Assert.Equal("AB123", punto.EquipoVehiculo.Vehiculo.Chapa);
            Assert.Equal("555-1234", punto.EquipoVehiculo.Chip.Numero);
            Assert.Equal("20-123", punto.EquipoVehiculo.Vehiculo.cliente.Cuit);
            Assert.Equal("Ana Perez", punto.EquipoVehiculo.Vehiculo.cliente.Entidad.Nya);
        }

        [Fact]
        public void GetEquipoVehiculosGivesTheCurrentDeviceOfEachVehicle()
        {
            // Single holds because this user has one vehicle, and its old device is excluded.
            EquipoVehiculo actual = service.GetEquipoVehiculos(session).Items.Single();

            Assert.Equal(equipoVehiculoId, actual.Id);
            Assert.Null(actual.FechaBaja);
        }

        [Fact]
        public void VehiclesAreReadByClientAndById()
        {
            Assert.Equal(vehiculoId, service.GetVehiculosByClienteLogin(session).Items.Single().Id);
            Assert.Equal("AB123", service.GetVehiculoByVehiculoId(vehiculoId, session).Chapa);
        }

        [Fact]
        public void GetVehiculoTiposListsTheTypes()
        {
            int tipo = Insert("vehiculo_tipo", new { nombre = "Camion" });

            Assert.Equal("Camion", service.GetVehiculoTipos(session).Items.Single(t => t.Id == tipo).Nombre);
        }

        [Fact]
        public void AlertsAreListedAllOrByAlarm()
        {
            // An alarm id derived from a GUID keeps rows from earlier runs out of the by-alarm
            // result. The other alert gets the next id, so it shows only in the unfiltered list.
            int alarma = Math.Abs(Guid.NewGuid().GetHashCode());
            int mine = Insert("alerta", new { alarma_id = alarma, mail = "a@b.c" });
            int other = Insert("alerta", new { alarma_id = alarma + 1 });

            Assert.Contains(service.GetAlertas(session).Items, a => a.Id == other);
            Assert.Equal(mine, service.GetAlertasByAlarmaId(alarma, session).Items.Single().Id);
        }

        [Fact]
        public void ChipIsReadByIdAndByDevice()
        {
            Assert.Equal(10.5m, service.GetChip(chipId, session).CostoFijo);
            Assert.Equal(chipId, service.GetChipByEquipoVehiculo(equipoVehiculoId, session).Id);
        }

        [Fact]
        public void GetEquipoVehiculoIdReturnsTheDevice()
        {
            EquipoVehiculo equipo = service.GetEquipoVehiculoId(equipoVehiculoId, session);

            Assert.Equal(vehiculoId, equipo.VehiculoID);
            Assert.Equal("current", equipo.Serie);
        }

        [Fact]
        public void ErrorsReachTheCallerThroughServicesPolicy()
        {
            // A device without a last point has no punto to map.
            Exception error = Assert.Throws<Exception>(() => service.GetUltimoPunto(-1, session));

            // ServicesPolicy replaces the error with a plain Exception carrying the fallback
            // message, and drops the original as InnerException.
            Assert.StartsWith("An Error has Occurred.", error.Message);
            Assert.Null(error.InnerException);
        }

        [Fact]
        public void HostedServiceAnswersASoapClient()
        {
            // The endpoint comes from the test configuration, and Single requires exactly one.
            using (var host = new ServiceHost(typeof(TaldaVia.ServiceNET.TaldaVia)))
            {
                host.Open();
                ServiceEndpoint endpoint = host.Description.Endpoints.Single();
                var factory = new ChannelFactory<ITaldaVia>(endpoint.Binding, endpoint.Address);
                ITaldaVia client = factory.CreateChannel();

                var soapSession = new SessionInformation { TokenGuid = client.Login(userName, "pw", Ip).TokenGuid, IPAddress = Ip };
                UltimoPunto punto = client.GetUltimosPuntos(soapSession).Items.Single(p => p.EquipoVehiculoId == equipoVehiculoId);
                Assert.Equal("Ana Perez", punto.EquipoVehiculo.Vehiculo.cliente.Entidad.Nya);
                // The InvalidSessionException's message reaches the SOAP client as the fault's
                // message.
                FaultException fault = Assert.ThrowsAny<FaultException>(() => client.GetSfGuardUser(new SessionInformation { TokenGuid = Guid.NewGuid(), IPAddress = Ip }));
                Assert.Equal("Invalid Session", fault.Message);
                // Abort tears down the channel factory without a closing handshake.
                factory.Abort();
            }
        }

        private static string Sha1(string text)
        {
            byte[] hash = SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(text));
            // Two lowercase hex digits per byte, so 10 becomes "0a".
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }

        private static MySqlConnection Open()
        {
            // Reads the DbDomain, Db, DbUser and DbPass keys from the configuration section, and
            // opens a new connection on each call, separate from the service's own.
            var profile = (IDictionary)ConfigurationManager.GetSection("connectionStringGroup/connectionProfileUser");
            var conn = new MySqlConnection(new MySqlConnectionStringBuilder
            {
                Server = (string)profile["DbDomain"], Database = (string)profile["Db"],
                UserID = (string)profile["DbUser"], Password = (string)profile["DbPass"]
            }.ConnectionString);
            conn.Open();
            return conn;
        }

        private static int Insert(string table, object row)
        {
            var columns = row.GetType().GetProperties();
            // The anonymous object's property names become the column list and its values the
            // parameters. Both come from the one columns array, so they stay aligned: new { nya,
            // activo } gives INSERT INTO entidad (nya, activo) VALUES (@p0, @p1).
            string sql = "INSERT INTO " + table + " (" + string.Join(", ", columns.Select(c => c.Name)) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            using (MySqlConnection conn = Open())
            using (MySqlCommand cmd = modEntitiesAlrero.Record.Command(conn, null, sql, columns.Select(c => c.GetValue(row)).ToArray()))
            {
                cmd.ExecuteNonQuery();
                // The new auto-increment key, narrowed from long to int.
                return (int)cmd.LastInsertedId;
            }
        }

        private static object Scalar(string sql, params object[] values)
        {
            using (MySqlConnection conn = Open())
            using (MySqlCommand cmd = modEntitiesAlrero.Record.Command(conn, null, sql, values))
            {
                // Returns the first column of the first row. For an UPDATE there is no row, and
                // the result is null.
                return cmd.ExecuteScalar();
            }
        }
    }
}
