/*
 * Reads and writes MySQL rows through record classes whose public fields share their names with
 * table columns. Record binds each value as @p0, @p1 and so on, and copies columns into fields by
 * reflection. FillBy methods load one row into an existing instance, and the static FillList
 * methods return a new record per row. Properties such as Cliente, vEquipoVehiculoActual and
 * lstVehiculo query through ClsVariablesSesion.Instancia.getConn, which builds one connection from
 * the static settings on its first read. The settings must be assigned before that read, and the
 * connection must be open before use, because ExecuteReader needs an open connection and nothing
 * here opens it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using MySql.Data.MySqlClient;

// The tests make their rows with the same parameterized commands.
[assembly: InternalsVisibleTo("Alrero.Tests")]

namespace modEntitiesAlrero
{
    /// <summary>
    /// The connection settings that TaldaVia reads from its configuration, and the one connection
    /// built from them, which every record shares.
    /// </summary>
    public class ClsVariablesSesion
    {
        /// <summary>
        /// These are read only when getConn first builds the connection, so a change made after
        /// that leaves the existing connection as it was.
        /// </summary>
        public static string DbDomain;
        public static string Db;
        public static string DbUser;
        public static string DbPass;
        /// <summary>
        /// The single instance, so every record and every call goes through the same _Conn.
        /// </summary>
        public static readonly ClsVariablesSesion Instancia = new ClsVariablesSesion();

        private MySqlConnection _Conn;

        public MySqlConnection getConn
        {
            get
            {
                // Built once on first read, reused afterwards, and returned unopened.
                if (_Conn == null)
                {
                    var builder = new MySqlConnectionStringBuilder { Server = DbDomain, Database = Db, UserID = DbUser, Password = DbPass };
                    _Conn = new MySqlConnection(builder.ConnectionString);
                }
                return _Conn;
            }
        }
    }

    /// <summary>
    /// Runs parameterized SQL (values bound as @p0, @p1, ...) and copies each column of a row into
    /// the record's public field of the same name. NULL columns leave the field at its default.
    /// </summary>
    internal static class Record
    {
        internal static MySqlCommand Command(MySqlConnection conn, MySqlTransaction trans, string sql, params object[] values)
        {
            var cmd = new MySqlCommand(sql, conn, trans);
            for (int i = 0; i < values.Length; i++)
            {
                // AddWithValue takes the parameter's type from the value's runtime type.
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return cmd;
        }

        /// <summary>
        /// Builds one new T per row and fills it. No rows gives an empty list, never null.
        /// </summary>
        internal static List<T> Query<T>(MySqlConnection conn, string sql, params object[] values) where T : new()
        {
            var list = new List<T>();
            using (MySqlCommand cmd = Command(conn, null, sql, values))
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new T();
                    Fill(item, reader);
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Loads the first row into target; without a row target keeps its values.
        /// </summary>
        internal static void Load(object target, MySqlConnection conn, string sql, params object[] values)
        {
            using (MySqlCommand cmd = Command(conn, null, sql, values))
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                // Only the first row is read, and any further rows are ignored.
                if (reader.Read())
                {
                    Fill(target, reader);
                }
            }
        }

        private static void Fill(object target, MySqlDataReader reader)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // GetField matches the column name exactly, case included, against public fields.
                // A column with no such field is skipped.
                FieldInfo field = target.GetType().GetField(reader.GetName(i));
                if (field != null && !reader.IsDBNull(i))
                {
                    // For a field such as DateTime? last_login the target type is DateTime, since
                    // the reader returns the plain value.
                    Type type = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
                    object value = reader.GetValue(i);
                    // A value already of the target type is stored as it is. Otherwise
                    // Convert.ChangeType converts it, so an integer id column lands in
                    // sf_guard_user's string id as its decimal text: 5 becomes "5". A value that
                    // cannot convert throws.
                    field.SetValue(target, type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type));
                }
            }
        }
    }

    public class sf_guard_user
    {
        public string id;
        public string first_name;
        public string last_name;
        public string email_address;
        public string username;
        public string algorithm;
        public string salt;
        public string password;
        public bool is_active;
        public bool is_super_admin;
        public DateTime? last_login;
        public int cliente_id;
        public DateTime created_at;
        public DateTime updated_at;

        /// <summary>
        /// When no row has this username, every field keeps its prior value, so on a fresh instance
        /// id stays null.
        /// </summary>
        public void FillBysf_guard_user(string username, ref MySqlConnection conn)
        {
            Record.Load(this, conn, "SELECT * FROM sf_guard_user WHERE username = @p0", username);
        }

        public void FillBysf_guard_user(int id, ref MySqlConnection conn)
        {
            Record.Load(this, conn, "SELECT * FROM sf_guard_user WHERE id = @p0", id);
        }

        /// <summary>
        /// Each read queries cliente afresh by cliente_id on the shared connection and returns a
        /// new instance. Without a row, that instance's fields stay at their defaults.
        /// </summary>
        public cliente Cliente
        {
            get
            {
                var cliente = new cliente();
                MySqlConnection conn = ClsVariablesSesion.Instancia.getConn;
                cliente.FillBycliente(cliente_id, ref conn);
                return cliente;
            }
        }
    }

    /// <summary>
    /// One row per login attempt. The tests count a row for a failed password as well as for a
    /// success, and read result values such as INVALID_PASSWORD.
    /// </summary>
    public class token
    {
        public int id;
        public Guid token_guid;
        public int user_id;
        public string result;
        public string ip_address;
        public DateTime created_at;
        public DateTime updated_at;
        /// <summary>
        /// The token's expiry. Tests refuse a token whose date_thru has passed, and see it pushed
        /// forward when the token is used.
        /// </summary>
        public DateTime date_thru;

        public void FillByTokenGuid(Guid tokenGuid, ref MySqlConnection conn)
        {
            Record.Load(this, conn, "SELECT * FROM token WHERE token_guid = @p0", tokenGuid);
        }

        /// <summary>
        /// Runs within the caller's transaction. Afterwards id holds the new auto-increment key,
        /// narrowed from long to int.
        /// </summary>
        public void Insert(ref MySqlConnection conn, ref MySqlTransaction trans)
        {
            using (MySqlCommand cmd = Record.Command(conn, trans,
                "INSERT INTO token (token_guid, user_id, result, ip_address, created_at, updated_at, date_thru) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                token_guid, user_id, result, ip_address, created_at, updated_at, date_thru))
            {
                cmd.ExecuteNonQuery();
                id = (int)cmd.LastInsertedId;
            }
        }

        /// <summary>
        /// Writes every column back to the row keyed by id, so id must come from an earlier Insert
        /// or FillByTokenGuid.
        /// </summary>
        public void Update(ref MySqlConnection conn, ref MySqlTransaction trans)
        {
            using (MySqlCommand cmd = Record.Command(conn, trans,
                "UPDATE token SET token_guid = @p0, user_id = @p1, result = @p2, ip_address = @p3, created_at = @p4, updated_at = @p5, date_thru = @p6 WHERE id = @p7",
                token_guid, user_id, result, ip_address, created_at, updated_at, date_thru, id))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The user's newest max tokens created since from, newest first.
        /// </summary>
        public static List<token> FillListByUserNameFromDateLast(int userId, DateTime from, int max, ref MySqlConnection conn)
        {
            // Ties on created_at are broken by id, so two tokens made in the same second still
            // come back newest first. With max 3 and from set 15 minutes back, at most three rows
            // from that window return.
            return Record.Query<token>(conn,
                "SELECT * FROM token WHERE user_id = @p0 AND created_at >= @p1 ORDER BY created_at DESC, id DESC LIMIT @p2",
                userId, from, max);
        }
    }

    /// <summary>
    /// Fill sets only these four fields, and any other punto columns have no field and are skipped.
    /// </summary>
    public class punto
    {
        public double latitud;
        public double longitud;
        public string lat2string;
        public string lng2string;
    }

    public class ultimo_punto
    {
        public int equipo_vehiculo_id;
        public int punto_id;
        public DateTime fechahora;
        public DateTime fechahora_real;
        public double velocidad;
        public int curso;
        public int gpio;
        public int senal;
        public double distancia;
        public string ubicacion;
        public bool ignicion;
        public int caracteristica_id;
        /// <summary>
        /// Set only by LoadPunto, and it stays null when punto_id is 0.
        /// </summary>
        public punto punto;

        public void FillByultimo_punto(int equipoVehiculoId, ref MySqlConnection conn)
        {
            Record.Load(this, conn, "SELECT * FROM ultimo_punto WHERE equipo_vehiculo_id = @p0", equipoVehiculoId);
            // Must follow Load, because LoadPunto reads the punto_id that Load filled.
            LoadPunto(conn);
        }

        /// <summary>
        /// The point of the client's vehicle with that codigo, through its current equipo_vehiculo.
        /// </summary>
        public void FillByultimo_punto(string codigo, int clienteId, ref MySqlConnection conn)
        {
            // Only devices with a NULL fechabaja are joined, so a retired device's point is not
            // returned. The cliente_id match keeps a codigo reused by another client from
            // matching.
            Record.Load(this, conn,
                "SELECT u.* FROM ultimo_punto u JOIN equipo_vehiculo ev ON ev.id = u.equipo_vehiculo_id AND ev.fechabaja IS NULL " +
                "JOIN vehiculo v ON v.id = ev.vehiculo_id WHERE v.codigo = @p0 AND v.cliente_id = @p1",
                codigo, clienteId);
            LoadPunto(conn);
        }

        public static List<ultimo_punto> FillList(ref MySqlConnection conn)
        {
            List<ultimo_punto> list = Record.Query<ultimo_punto>(conn, "SELECT * FROM ultimo_punto");
            // Each row costs one extra query for its punto, so n rows cost n + 1 queries.
            foreach (ultimo_punto item in list)
            {
                item.LoadPunto(conn);
            }
            return list;
        }

        private void LoadPunto(MySqlConnection conn)
        {
            // punto_id is 0 when no ultimo_punto row was found or the column was NULL. In that
            // case no query runs and punto stays null.
            if (punto_id > 0)
            {
                punto = new punto();
                Record.Load(punto, conn, "SELECT * FROM punto WHERE id = @p0", punto_id);
            }
        }
    }

    public class equipo_vehiculo
    {
        public int id;
        public double consumo;
        public int equipo_id;
        public DateTime fechaalta;
        /// <summary>
        /// NULL marks the vehicle's current device, and the current-device queries select on
        /// fechabaja IS NULL.
        /// </summary>
        public DateTime? fechabaja;
        public int intervalo;
        public string serie;
        public int vehiculo_id;

        public void FillByequipo_vehiculo(int id, ref MySqlConnection conn)
        {
            Record.Load(this, conn, "SELECT * FROM equipo_vehiculo WHERE id = @p0", id);
        }
    }

    public class vehiculo
    {
        public int id;
        public string marca;
        public string chapa;
        public string tipo_vehiculo;
        public string color;
        public string combustible;
        public int cliente_id;
        public int vehiculo_tipo_id;
        public double odometro;
        public int conductor_id;
        public string codigo;

        public void FillByvehiculo(int id, ref MySqlConnection conn)
        {
            Record.Load(this, conn, "SELECT * FROM vehiculo WHERE id = @p0", id);
        }

        /// <summary>
        /// The vehicle's equipo_vehiculo that has no fechabaja.
        /// </summary>
        public equipo_vehiculo vEquipoVehiculoActual
        {
            get
            {
                // If several rows have no fechabaja, the first one the server returns is used. If
                // there are none, the result keeps id 0 and default fields.
                var actual = new equipo_vehiculo();
                Record.Load(actual, ClsVariablesSesion.Instancia.getConn,
                    "SELECT * FROM equipo_vehiculo WHERE vehiculo_id = @p0 AND fechabaja IS NULL", id);
                return actual;
            }
        }
    }

    public class cliente
    {
        public int id;
        public int entidad_id;
        public string cuit;
        public string contacto;
        public DateTime fechaalta;
        public string tipofactura;

        public void FillBycliente(int id, ref MySqlConnection conn)
        {
            Record.Load(this, conn, "SELECT * FROM cliente WHERE id = @p0", id);
        }

        public List<vehiculo> lstVehiculo
        {
            // Queries again on every read and returns a new list each time.
            get { return Record.Query<vehiculo>(ClsVariablesSesion.Instancia.getConn, "SELECT * FROM vehiculo WHERE cliente_id = @p0", id); }
        }
    }

    public class chip
    {
        public int id;
        public string imei;
        public string empresa;
        public string numero;
        public string servicio;
        public decimal costo_fijo;
        public decimal costo_variable;
        public int equipo_vehiculo_id;

        public void FillBychip(int id, ref MySqlConnection conn)
        {
            Record.Load(this, conn, "SELECT * FROM chip WHERE id = @p0", id);
        }

        public void FillByEquipoVehiculo(int equipoVehiculoId, ref MySqlConnection conn)
        {
            // A device with several chips yields only the first row returned.
            Record.Load(this, conn, "SELECT * FROM chip WHERE equipo_vehiculo_id = @p0", equipoVehiculoId);
        }
    }

    public class entidad
    {
        public int id;
        public string nya;
        public string domicilio;
        public string mail;
        public DateTime fecha_nac;
        public string documento;
        public string tipo_doc;
        public string sexo;
        public string observacion;
        public bool activo;
        public int localidad_id;

        public void FillByentidad(int id, ref MySqlConnection conn)
        {
            Record.Load(this, conn, "SELECT * FROM entidad WHERE id = @p0", id);
        }
    }

    public class alerta
    {
        public int id;
        public string mail;
        public string telefono;
        public int contacto_id;
        public int alarma_id;

        public static List<alerta> FillList(ref MySqlConnection conn)
        {
            // Returns every alerta row, with no filter by client.
            return Record.Query<alerta>(conn, "SELECT * FROM alerta");
        }

        public static List<alerta> FillListByAlarma(int alarmaId, ref MySqlConnection conn)
        {
            return Record.Query<alerta>(conn, "SELECT * FROM alerta WHERE alarma_id = @p0", alarmaId);
        }
    }

    public class vehiculo_tipo
    {
        public int id;
        public string nombre;
        public string imagen;

        public static List<vehiculo_tipo> FillList(ref MySqlConnection conn)
        {
            return Record.Query<vehiculo_tipo>(conn, "SELECT * FROM vehiculo_tipo");
        }
    }

    public class equipo
    {
        public int id;
        public string descripcion;
        public string marca;
        public string modelo;
        public string tipo;
    }
}
