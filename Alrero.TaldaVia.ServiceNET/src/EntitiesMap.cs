/*
 * Converts records of the modEntitiesAlrero types into the matching Alrero.TaldaVia.Entities
 * types, with one static pair of methods per kind of record. Each single-item method builds a new
 * entity with an object initializer and copies the fields one to one. Each list method creates its
 * collection type with an empty Items list, then fills it by running the single-item method over
 * the input in order. The class holds no state, so its methods can be called in any order. Only
 * the user and last-point mappings do more than copy: one parses a string id, the other reads
 * through a nested point object.
 */
using Alrero.TaldaVia.Entities;
using modEntitiesAlrero;
using System.Linq;
using System.Collections.Generic;
namespace Alrero.TaldaVia.ServiceNET
{
  /// <summary>
  /// Every member is static and reads only its argument, so each call allocates new objects and
  /// shares nothing with earlier calls.
  /// </summary>
  internal static class EntitiesMap
  {
    public static Alrero.TaldaVia.Entities.SFGuardUser GetSFGuardUser(modEntitiesAlrero.sf_guard_user sf_guard_user)
    {
      // Id is the only field that gets converted. The source id is a string, so an empty string
      // maps to 0 and any other value goes through int.Parse. For example, "42" gives 42, "4a"
      // throws FormatException, "99999999999" throws OverflowException, and a null id throws
      // NullReferenceException at the Length check.
      return new Alrero.TaldaVia.Entities.SFGuardUser
      {
        Id = (sf_guard_user.id.Length > 0 ? (int.Parse(sf_guard_user.id)) : 0),
        FirstName = sf_guard_user.first_name,
        LastName = sf_guard_user.last_name,
        EmailAddress = sf_guard_user.email_address,
        UserName = sf_guard_user.username,
        Algorithm = sf_guard_user.algorithm,
        Salt = sf_guard_user.salt,
        Password = sf_guard_user.password,
        IsActive = sf_guard_user.is_active,
        IsSuperAdmin = sf_guard_user.is_super_admin,
        LastLogin = sf_guard_user.last_login,
        ClienteID = sf_guard_user.cliente_id,
        CreatedAt = sf_guard_user.created_at,
        UpdatedAt = sf_guard_user.updated_at
      };
    }

    /// <summary>
    /// The wrapper is built first with an empty Items list, so an empty input returns an empty,
    /// non-null Items rather than null.
    /// </summary>
    public static SFGuardUsers GetSFGuardUsers(List<modEntitiesAlrero.sf_guard_user> sf_guard_user_list)
    {
      var ret = new SFGuardUsers
      {
        Items = new List<SFGuardUser>()
      };
      // The query is lazy, so GetSFGuardUser runs inside AddRange and the output keeps the input
      // order. If any row fails to parse, the exception leaves this method and no partial result
      // is returned. A null list makes the LINQ Select throw ArgumentNullException.
      ret.Items.AddRange(from item in sf_guard_user_list
                         select GetSFGuardUser(item));
      return ret;
    }

    /// <summary>
    /// This is a plain field copy. The target property Interalo receives the source intervalo
    /// value, so a rename on either side must keep the two matched.
    /// </summary>
    public static Alrero.TaldaVia.Entities.EquipoVehiculo GetEquipoVehiculo(modEntitiesAlrero.equipo_vehiculo equipo_vehiculo)
    {
      return new Alrero.TaldaVia.Entities.EquipoVehiculo
      {
        Consumo = equipo_vehiculo.consumo,
        EquipoID = equipo_vehiculo.equipo_id,
        FechaAlta = equipo_vehiculo.fechaalta,
        FechaBaja = equipo_vehiculo.fechabaja,
        Id = equipo_vehiculo.id,
        Interalo = equipo_vehiculo.intervalo,
        Serie = equipo_vehiculo.serie,
        VehiculoID = equipo_vehiculo.vehiculo_id
      };
    }

    /// <summary>
    /// This follows the same pattern as the user list: mapped items come out in input order, and an
    /// empty input gives an empty Items.
    /// </summary>
    public static EquipoVehiculos GetEquipoVehiculos(List<modEntitiesAlrero.equipo_vehiculo> equipo_vehiculo_list)
    {
      var ret = new EquipoVehiculos
      {
        Items = new List<EquipoVehiculo>()
      };
      ret.Items.AddRange(from item in equipo_vehiculo_list
                         select GetEquipoVehiculo(item));
      return ret;
    }

    /// <summary>
    /// The contact and alarm references are copied as raw ids only; no related rows are read here.
    /// </summary>
    public static Alrero.TaldaVia.Entities.Alerta GetAlerta(modEntitiesAlrero.alerta alerta)
    {
      return new Alrero.TaldaVia.Entities.Alerta
      {
        Id = alerta.id,
        Mail = alerta.mail,
        Telefono = alerta.telefono,
        ContactoID = alerta.contacto_id,
        AlarmaID = alerta.alarma_id
      };
    }

    public static Alertas GetAlertas(List<modEntitiesAlrero.alerta> alerta_list)
    {
      var ret = new Alertas
      {
        Items = new List<Alerta>()
      };
      ret.Items.AddRange(from item in alerta_list
                         select GetAlerta(item));
      return ret;
    }

    /// <summary>
    /// EquipoVehiculoId is kept as the raw source value rather than being turned into a nested
    /// object.
    /// </summary>
    public static Alrero.TaldaVia.Entities.Chip GetChip(modEntitiesAlrero.chip chip)
    {
      return new Alrero.TaldaVia.Entities.Chip
      {
        Id = chip.id,
        Imei = chip.imei,
        Empresa = chip.empresa,
        Numero = chip.numero,
        Servicio = chip.servicio,
        CostoFijo = chip.costo_fijo,
        CostoVariable = chip.costo_variable,
        EquipoVehiculoId = chip.equipo_vehiculo_id
      };
    }

    public static Chips GetChips(List<modEntitiesAlrero.chip> chip_list)
    {
      var ret = new Chips
      {
        Items = new List<Chip>()
      };
      ret.Items.AddRange(from item in chip_list
                         select GetChip(item));
      return ret;
    }

    public static Alrero.TaldaVia.Entities.Cliente GetCliente(modEntitiesAlrero.cliente cliente)
    {
      return new Alrero.TaldaVia.Entities.Cliente
      {
        Id = cliente.id,
        EntidadId = cliente.entidad_id,
        Cuit = cliente.cuit,
        Contacto = cliente.contacto,
        FechaAlta = cliente.fechaalta,
        TipoFactura = cliente.tipofactura
      };
    }

    public static Clientes GetClientes(List<modEntitiesAlrero.cliente> cliente_list)
    {
      var ret = new Clientes
      {
        Items = new List<Cliente>()
      };
      ret.Items.AddRange(from item in cliente_list
                         select GetCliente(item));
      return ret;
    }

    /// <summary>
    /// All eleven fields are copied without conversion, including the target's lowercase activo
    /// property.
    /// </summary>
    public static Alrero.TaldaVia.Entities.Entidad GetEntidad(modEntitiesAlrero.entidad entidad)
    {
      return new Alrero.TaldaVia.Entities.Entidad
      {
        Id = entidad.id,
        Nya = entidad.nya,
        Domicilio = entidad.domicilio,
        Mail = entidad.mail,
        FechaNac = entidad.fecha_nac,
        Documento = entidad.documento,
        TipoDoc = entidad.tipo_doc,
        Sexo = entidad.sexo,
        Observacion = entidad.observacion,
        activo = entidad.activo,
        LocalidadId = entidad.localidad_id
      };
    }

    public static Entidades GetEntidades(List<modEntitiesAlrero.entidad> entidad_list)
    {
      var ret = new Entidades
      {
        Items = new List<Entidad>()
      };
      ret.Items.AddRange(from item in entidad_list
                         select GetEntidad(item));
      return ret;
    }

    public static Alrero.TaldaVia.Entities.Equipo GetEquipo(modEntitiesAlrero.equipo equipo)
    {
      return new Alrero.TaldaVia.Entities.Equipo
      {
        Id = equipo.id,
        Descripcion = equipo.descripcion,
        Marca = equipo.marca,
        Modelo = equipo.modelo,
        Tipo = equipo.tipo
      };
    }

    public static Equipos GetEquipos(List<modEntitiesAlrero.equipo> equipo_list)
    {
      var ret = new Equipos
      {
        Items = new List<Equipo>()
      };
      ret.Items.AddRange(from item in equipo_list
                         select GetEquipo(item));
      return ret;
    }

    /// <summary>
    /// The record is flattened: its top-level fields are copied directly, and the four coordinate
    /// values are lifted out of the nested punto object.
    /// </summary>
    public static Alrero.TaldaVia.Entities.UltimoPunto GetUltimoPunto(modEntitiesAlrero.ultimo_punto ultimo_punto)
    {
      // ultimo_punto.punto is dereferenced four times, so a null punto throws
      // NullReferenceException, and GetUltimoPuntos fails along with it for the whole list.
      return new Alrero.TaldaVia.Entities.UltimoPunto
      {
        EquipoVehiculoId = ultimo_punto.equipo_vehiculo_id,
        FechaHora = ultimo_punto.fechahora,
        FechaHoraReal = ultimo_punto.fechahora_real,
        Velocidad = ultimo_punto.velocidad,
        Curso = ultimo_punto.curso,
        Gpio = ultimo_punto.gpio,
        Senal = ultimo_punto.senal,
        Distancia = ultimo_punto.distancia,
        Ubicacion = ultimo_punto.ubicacion,
        Ignicion = ultimo_punto.ignicion,
        CaracteristicaId = ultimo_punto.caracteristica_id,
        Latitud = ultimo_punto.punto.latitud,
        Longitud = ultimo_punto.punto.longitud,
        Lat2string = ultimo_punto.punto.lat2string,
        Lng2string = ultimo_punto.punto.lng2string,
      };
    }

    public static UltimoPuntos GetUltimoPuntos(List<modEntitiesAlrero.ultimo_punto> ultimo_punto_list)
    {
      var ret = new UltimoPuntos
      {
        Items = new List<UltimoPunto>()
      };
      ret.Items.AddRange(from item in ultimo_punto_list
                         select GetUltimoPunto(item));
      return ret;
    }
    /// <summary>
    /// ClienteId, VehiculoTipoId and ConductorId are copied as plain values and are not resolved to
    /// their related objects.
    /// </summary>
    public static Alrero.TaldaVia.Entities.Vehiculo GetVehiculo(modEntitiesAlrero.vehiculo vehiculo)
    {
      return new Alrero.TaldaVia.Entities.Vehiculo
      {
        Id = vehiculo.id,
        Marca = vehiculo.marca,
        Chapa = vehiculo.chapa,
        TipoVehiculo = vehiculo.tipo_vehiculo,
        Color = vehiculo.color,
        Combustible = vehiculo.combustible,
        ClienteId = vehiculo.cliente_id,
        VehiculoTipoId = vehiculo.vehiculo_tipo_id,
        Odometro = vehiculo.odometro,
        ConductorId = vehiculo.conductor_id,
        Codigo = vehiculo.codigo
      };
    }

    public static Vehiculos GetVehiculos(List<modEntitiesAlrero.vehiculo> vehiculo_list)
    {
      var ret = new Vehiculos
      {
        Items = new List<Vehiculo>()
      };
      ret.Items.AddRange(from item in vehiculo_list
                         select GetVehiculo(item));
      return ret;
    }
    public static Alrero.TaldaVia.Entities.VehiculoTipo GetVehiculoTipo(modEntitiesAlrero.vehiculo_tipo vehiculotipo)
    {
      return new Alrero.TaldaVia.Entities.VehiculoTipo
      {
        Id = vehiculotipo.id,
        Nombre = vehiculotipo.nombre,
        Imagen = vehiculotipo.imagen
      };
    }

    public static VehiculoTipos GetVehiculoTipos(List<modEntitiesAlrero.vehiculo_tipo> vehiculotipo_list)
    {
      var ret = new VehiculoTipos
      {
        Items = new List<VehiculoTipo>()
      };
      // As in the other list methods, mapping runs during AddRange, so the returned VehiculoTipos
      // is fully populated when this method returns.
      ret.Items.AddRange(from item in vehiculotipo_list
                         select GetVehiculoTipo(item));
      return ret;
    }

  }
}
