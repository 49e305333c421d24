/*
 * A WCF service contract. Login checks a user's credentials and issues a token, Logout ends it,
 * and every other operation takes SessionInformation and reads data for the logged-in user. A bad
 * session raises InvalidSessionException, which a SOAP client receives as a fault reading "Invalid
 * Session".
 */
using System;
using System.ServiceModel;
using Alrero.TaldaVia.Entities;

namespace Alrero.TaldaVia.Interfaces
{
    [ServiceContract]
    public interface ITaldaVia
    {
        /// <summary>
        /// Refused credentials come back as an ErrorCode and ErrorMessage inside LoginResult rather
        /// than as an exception.
        /// </summary>
        [OperationContract]
        LoginResult Login(String UserName, String Password, String IPAddress);

        [OperationContract]
        void Logout(SessionInformation Session);

        [OperationContract]
        UltimoPunto GetUltimoPunto(int EquipoVehiculoID, SessionInformation Session);

        /// <summary>
        /// The tests show the vehicle being found under the logged-in user's client even when
        /// clienteId names another one.
        /// </summary>
        [OperationContract]
        UltimoPunto GetUltimoPuntoByVehiculoCodigo(string Codigo, int clienteId, SessionInformation Session);

        [OperationContract]
        SFGuardUser GetSfGuardUser(SessionInformation Session);

        [OperationContract]
        EquipoVehiculos GetEquipoVehiculos(SessionInformation Session);

        [OperationContract]
        Alertas GetAlertas(SessionInformation Session);

        [OperationContract]
        Alertas GetAlertasByAlarmaId(int AlarmaId, SessionInformation Session);

        [OperationContract]
        Vehiculo GetVehiculoByVehiculoId(int VehiculoId, SessionInformation Session);

        [OperationContract]
        Vehiculos GetVehiculosByClienteLogin(SessionInformation Session);

        [OperationContract]
        VehiculoTipos GetVehiculoTipos(SessionInformation Session);

        [OperationContract]
        UltimoPuntos GetUltimosPuntos(SessionInformation Session);

        [OperationContract]
        Chip GetChip(Int32 ChipID, SessionInformation Session);

        [OperationContract]
        Chip GetChipByEquipoVehiculo(Int32 EquipoVehiculoID, SessionInformation Session);

        [OperationContract]
        EquipoVehiculo GetEquipoVehiculoId(Int32 Id, SessionInformation Session);
    }
}
