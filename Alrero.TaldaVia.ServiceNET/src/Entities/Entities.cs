/*
 * Property-only types that the ITaldaVia operations take and return, each holding PascalCase
 * counterparts of a modEntitiesAlrero record's columns. Results nest: an UltimoPunto carries its
 * EquipoVehiculo, which carries its Vehiculo and Chip. The Vehiculo carries its cliente with that
 * client's Entidad, so one call can hand back joined data, which the tests read down to
 * Entidad.Nya. The plural classes at the end wrap a list in Items for operations that return many
 * rows.
 */
using System;
using System.Collections.Generic;

namespace Alrero.TaldaVia.Entities
{
    /// <summary>
    /// Values run from 0 to 4 in declaration order, and LoginResult.ErrorCode carries them cast to
    /// short, which is how the tests compare them, as in (short)SessionResult.Ok.
    /// </summary>
    public enum SessionResult { Ok, Blocked, Failed, InvalidUserName, Exception }

    public class LoginResult
    {
        /// <summary>
        /// Holds a SessionResult cast to short. With it, ErrorMessage explains a refusal, such as
        /// "Invalid Password", "Invalid UserName" or "Account Locked" in the tests.
        /// </summary>
        public short ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Left as Guid.Empty when the login is refused, as the lockout test checks. Otherwise it
        /// goes into SessionInformation.TokenGuid for later calls.
        /// </summary>
        public Guid TokenGuid { get; set; }
        /// <summary>
        /// The tests expect 20 here, and a renewed token's date_thru lands about 20 minutes ahead.
        /// </summary>
        public int Timeout { get; set; }
    }

    /// <summary>
    /// Every operation except Login takes one of these. The service refuses it when the token is
    /// unknown, has expired, or was issued to a different IPAddress.
    /// </summary>
    public class SessionInformation
    {
        public Guid TokenGuid { get; set; }
        public string IPAddress { get; set; }
    }

    public class SFGuardUser
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }
        public string Algorithm { get; set; }
        public string Salt { get; set; }
        /// <summary>
        /// In the test setup, Password holds the lowercase hex SHA-1 of Salt followed by the plain
        /// password.
        /// </summary>
        public string Password { get; set; }
        public bool IsActive { get; set; }
        public bool IsSuperAdmin { get; set; }
        public DateTime? LastLogin { get; set; }
        public int ClienteID { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class EquipoVehiculo
    {
        public int Id { get; set; }
        public double Consumo { get; set; }
        public int EquipoID { get; set; }
        public DateTime FechaAlta { get; set; }
        /// <summary>
        /// Null marks the vehicle's current device, and a dated FechaBaja marks one taken off,
        /// which the current-device lookups pass over.
        /// </summary>
        public DateTime? FechaBaja { get; set; }
        public int Interalo { get; set; }
        public string Serie { get; set; }
        public int VehiculoID { get; set; }
        public Vehiculo Vehiculo { get; set; }
        public Chip Chip { get; set; }
    }

    public class Alerta
    {
        public int Id { get; set; }
        public string Mail { get; set; }
        public string Telefono { get; set; }
        public int ContactoID { get; set; }
        public int AlarmaID { get; set; }
    }

    public class Chip
    {
        public int Id { get; set; }
        public string Imei { get; set; }
        public string Empresa { get; set; }
        public string Numero { get; set; }
        public string Servicio { get; set; }
        public decimal CostoFijo { get; set; }
        public decimal CostoVariable { get; set; }
        public int EquipoVehiculoId { get; set; }
    }

    public class Cliente
    {
        public int Id { get; set; }
        public int EntidadId { get; set; }
        public string Cuit { get; set; }
        public string Contacto { get; set; }
        public DateTime FechaAlta { get; set; }
        public string TipoFactura { get; set; }
        public Entidad Entidad { get; set; }
    }

    public class Entidad
    {
        public int Id { get; set; }
        public string Nya { get; set; }
        public string Domicilio { get; set; }
        public string Mail { get; set; }
        public DateTime FechaNac { get; set; }
        public string Documento { get; set; }
        public string TipoDoc { get; set; }
        public string Sexo { get; set; }
        public string Observacion { get; set; }
        public bool activo { get; set; }
        public int LocalidadId { get; set; }
    }

    public class Equipo
    {
        public int Id { get; set; }
        public string Descripcion { get; set; }
        public string Marca { get; set; }
        public string Modelo { get; set; }
        public string Tipo { get; set; }
    }

    /// <summary>
    /// Joins an ultimo_punto row with its punto row. Latitud, Longitud, Lat2string and Lng2string
    /// come from the punto.
    /// </summary>
    public class UltimoPunto
    {
        public int EquipoVehiculoId { get; set; }
        public DateTime FechaHora { get; set; }
        public DateTime FechaHoraReal { get; set; }
        public double Velocidad { get; set; }
        public int Curso { get; set; }
        public int Gpio { get; set; }
        public int Senal { get; set; }
        public double Distancia { get; set; }
        public string Ubicacion { get; set; }
        public bool Ignicion { get; set; }
        public int CaracteristicaId { get; set; }
        public double Latitud { get; set; }
        public double Longitud { get; set; }
        public string Lat2string { get; set; }
        public string Lng2string { get; set; }
        public EquipoVehiculo EquipoVehiculo { get; set; }
    }

    public class Vehiculo
    {
        public int Id { get; set; }
        public string Marca { get; set; }
        public string Chapa { get; set; }
        public string TipoVehiculo { get; set; }
        public string Color { get; set; }
        public string Combustible { get; set; }
        public int ClienteId { get; set; }
        public int VehiculoTipoId { get; set; }
        public double Odometro { get; set; }
        public int ConductorId { get; set; }
        public string Codigo { get; set; }
        public Cliente cliente { get; set; }
    }

    public class VehiculoTipo
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string Imagen { get; set; }
    }

    /// <summary>
    /// Each of these wrappers holds a list of one entity in Items, for operations that return
    /// several rows.
    /// </summary>
    public class SFGuardUsers { public List<SFGuardUser> Items { get; set; } }

    public class EquipoVehiculos { public List<EquipoVehiculo> Items { get; set; } }

    public class Alertas { public List<Alerta> Items { get; set; } }

    public class Chips { public List<Chip> Items { get; set; } }

    public class Clientes { public List<Cliente> Items { get; set; } }

    public class Entidades { public List<Entidad> Items { get; set; } }

    public class Equipos { public List<Equipo> Items { get; set; } }

    public class UltimoPuntos { public List<UltimoPunto> Items { get; set; } }

    public class Vehiculos { public List<Vehiculo> Items { get; set; } }

    public class VehiculoTipos { public List<VehiculoTipo> Items { get; set; } }
}
