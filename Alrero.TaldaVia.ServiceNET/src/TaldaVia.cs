/*
 * Authenticates users against the user and token tables in MySQL, and serves tracking data (last
 * points, vehicles, chips, alerts, clients) to callers whose token is still valid. Every public
 * read first calls ProcessSession. That call checks the token GUID for expiry and, if configured,
 * the caller's IP address, and may push the expiry forward. Each read then opens the connection
 * from ClsVariablesSesion.Instancia.getConn, fills modEntitiesAlrero entities, maps them through
 * EntitiesMap and closes the connection in finally. Errors inside the try go to ProcessException
 * and the Enterprise Library "ServicesPolicy". When that policy does not ask for a rethrow, the
 * method returns its default-constructed result.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Alrero.TaldaVia.Interfaces;
using Alrero.TaldaVia.Entities;

using System.Configuration;
using MySql.Data.MySqlClient;
using System.Collections;
using Alrero.Exceptions;
using System.Security.Cryptography;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace Alrero.TaldaVia.ServiceNET
{
    public class TaldaVia : ITaldaVia, IDisposable
    {
        public LoginResult Login(String UserName, String Password, String IPAddress) {
            // ErrorCode starts as Ok, and only the failing branches overwrite it, so a successful
            // login keeps Ok without assigning it again.
            LoginResult result = new LoginResult() { ErrorCode = (short)SessionResult.Ok };
            try
            {
                result.ErrorCode = (short)SessionResult.Ok;

                MySqlConnection conn = OpenDBConnection();
                // No transaction is started here; the null reference is what every Insert below
                // receives by reference.
                MySqlTransaction trans = null;
                // One timestamp drives created_at, the start of the lockout window and the expiry,
                // so every value written for this attempt is consistent.
                DateTime LoginDateTime = DateTime.Now;
                
                // Every branch inserts exactly one token row, so the token table doubles as a log
                // of attempts; the lockout check below reads those rows back.
                modEntitiesAlrero.token Token = new modEntitiesAlrero.token();
                Token.created_at = LoginDateTime;
                Token.ip_address = IPAddress;
                
                modEntitiesAlrero.sf_guard_user User = new modEntitiesAlrero.sf_guard_user();
                User.FillBysf_guard_user(UserName, ref conn);
                int UserId = 0;
                // A user counts as found only when the filled id is non-empty and parses as an
                // integer; anything else falls to the INVALID_USERNAME branch.
                if (!String.IsNullOrEmpty(User.id) && Int32.TryParse(User.id, out UserId))
                {
                    // The settings are parsed with Int32.Parse, so a missing or non-numeric value
                    // throws; the catch below then reports SessionResult.Exception.
                    IDictionary conf = (IDictionary)ConfigurationManager.GetSection("securityLoginCofig");
                    // Window start: with LockedAccountMinutes set to 15 and a login at 10:30, only
                    // attempts from 10:15 onward are considered.
                    DateTime CheckSuccesDate = LoginDateTime.AddMinutes( -Int32.Parse((String)conf["LockedAccountMinutes"]));
                    int MaxAttempts = Int32.Parse( (String)conf["LockedAccountAttempts"] );
                    List<modEntitiesAlrero.token> Attempts = modEntitiesAlrero.token.FillListByUserNameFromDateLast(UserId, CheckSuccesDate, MaxAttempts, ref conn);
                    // The account is locked only when the window holds exactly MaxAttempts rows
                    // and none of them is a success. Example with MaxAttempts 3: three
                    // INVALID_PASSWORD rows block the login, but if one of the three is
                    // LOGIN_SUCCESSFULLY the password is checked as usual.
                    if (!Attempts.Exists(t=> t.result == "LOGIN_SUCCESSFULLY")  && Attempts.Count == MaxAttempts)
                    {
                        // The password is not checked on this path, so even a correct password is
                        // refused while the lock condition holds.
                        result.ErrorCode = (short)SessionResult.Blocked;
                        result.ErrorMessage = "Account Locked";
                        result.TokenGuid = Guid.Empty;                        

                        Token.token_guid = Guid.Empty;
                        Token.user_id = UserId;
                        Token.result = "INVALID_ACCOUNT_LOCKED";
                        Token.updated_at = LoginDateTime;
                        // date_thru equals the creation time and the GUID is empty, so this row
                        // can never pass IsTokenValid for any later request.
                        Token.date_thru = LoginDateTime;
                        // The locked attempt is logged as a non-success row for this user, so it
                        // can count toward the lock condition of later attempts.
                        Token.Insert(ref conn, ref trans);
                    }
                    else if (VerifyPassword(UserName, Password, User))
                    {
                        // This new GUID is what the client must send back as Session.TokenGuid on
                        // every later call.
                        result.TokenGuid = Guid.NewGuid();
                        // Timeout is in minutes; with LoginSessionTimeout 20 and a login at 10:00,
                        // the token's date_thru becomes 10:20.
                        result.Timeout = Int32.Parse( (String)conf["LoginSessionTimeout"] );

                        Token.token_guid = result.TokenGuid;
                        Token.user_id = UserId;
                        Token.result = "LOGIN_SUCCESSFULLY";
                        Token.date_thru = LoginDateTime.AddMinutes( result.Timeout );
                        Token.Insert(ref conn, ref trans);

                    }
                    else {
                        // The user exists but the hash comparison failed; the row still records
                        // the user id so it counts toward that user's lockout.
                        result.ErrorCode = (short)SessionResult.Failed;
                        result.ErrorMessage = "Invalid Password";
                        result.TokenGuid = Guid.Empty;

                        Token.token_guid = Guid.Empty;
                        Token.user_id = UserId;
                        Token.result = "INVALID_PASSWORD";
                        Token.updated_at = LoginDateTime;
                        Token.date_thru = LoginDateTime;
                        Token.Insert(ref conn, ref trans);
                    }
                }
                else
                {
                    // No user could be resolved, so the row is logged with user_id 0 and counts
                    // against no account.
                    result.ErrorCode = (short)SessionResult.InvalidUserName;
                    result.ErrorMessage = "Invalid UserName";
                    result.TokenGuid = Guid.Empty;

                    Token.token_guid = Guid.Empty;
                    Token.user_id = 0;
                    Token.result = "INVALID_USERNAME";
                    Token.updated_at = LoginDateTime;
                    Token.date_thru = LoginDateTime;
                    Token.Insert(ref conn, ref trans);
                }
                
            }
            catch (Exception ex)
            {
                // The caller gets only a generic message. If ProcessException throws a
                // replacement, this result is never returned.
                result.ErrorCode = (short)SessionResult.Exception;
                result.ErrorMessage = "Error";
                ProcessException(ex);
            }
            finally {
                // Runs on every exit path, including after the inserts above, so the connection is
                // closed whether the attempt succeeded, failed or threw.
                CloseDBConnection();
            }
            return result;
        }

        public void Logout(SessionInformation Session) {
            // CheckSession is false, so an expired or IP-mismatched token can still log out; no
            // InvalidSessionException is thrown here.
            ProcessSession(Session,false);
            try
            {
                MySqlConnection conn = OpenDBConnection();
                MySqlTransaction trans = null;
                modEntitiesAlrero.token Token = new modEntitiesAlrero.token();
                Token.FillByTokenGuid(Session.TokenGuid, ref conn);
                DateTime LoginDateTime = DateTime.Now;
                // Only a token that has not yet expired is shortened to now, which makes
                // IsTokenValid reject it from then on; tokens already past date_thru are left
                // untouched.
                if (Token.date_thru > LoginDateTime)
                {
                    Token.date_thru = LoginDateTime;
                    Token.updated_at = LoginDateTime;
                    Token.Update(ref conn, ref trans);
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally {
                CloseDBConnection();
            }
        }

        public UltimoPunto GetUltimoPunto(int EquipoVehiculoID, SessionInformation Session)
        {
            // This call sits outside the try, so an InvalidSessionException reaches the caller
            // directly instead of passing through ProcessException.
            ProcessSession(Session);
            UltimoPunto UltimoPunto = new UltimoPunto();
            try
            {
                MySqlConnection conn = OpenDBConnection();
                modEntitiesAlrero.ultimo_punto ultimo_punto = new modEntitiesAlrero.ultimo_punto();
                ultimo_punto.FillByultimo_punto(EquipoVehiculoID, ref conn);
                UltimoPunto = EntitiesMap.GetUltimoPunto(ultimo_punto);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally {
                CloseDBConnection();
            }
            return UltimoPunto;
        }

        public UltimoPunto GetUltimoPuntoByVehiculoCodigo(string Codigo, int clienteId, SessionInformation Session) {
            ProcessSession(Session);
            UltimoPunto ultimoPunto = new UltimoPunto();
            try
            {
                MySqlConnection conn = OpenDBConnection();
                modEntitiesAlrero.ultimo_punto ultimo_punto = new modEntitiesAlrero.ultimo_punto();
                modEntitiesAlrero.token token = new modEntitiesAlrero.token();
                // Resolves token, then user, then that user's cliente_id; the point is looked up
                // by vehicle code within that client.
                token.FillByTokenGuid(Session.TokenGuid, ref conn);
                modEntitiesAlrero.sf_guard_user user = new modEntitiesAlrero.sf_guard_user();
                user.FillBysf_guard_user(token.user_id, ref conn);
                ultimo_punto.FillByultimo_punto(Codigo, user.cliente_id, ref conn);
                ultimoPunto = EntitiesMap.GetUltimoPunto(ultimo_punto);
                modEntitiesAlrero.equipo_vehiculo equipo_vehiculo = new modEntitiesAlrero.equipo_vehiculo();
                modEntitiesAlrero.vehiculo vehiculo = new modEntitiesAlrero.vehiculo();
                // The nested vehicle data is loaded from the EquipoVehiculoId of the mapped point,
                // so it follows whatever row the code lookup produced.
                equipo_vehiculo.FillByequipo_vehiculo(ultimoPunto.EquipoVehiculoId, ref conn);
                vehiculo.FillByvehiculo(equipo_vehiculo.vehiculo_id, ref conn);
                ultimoPunto.EquipoVehiculo = EntitiesMap.GetEquipoVehiculo(equipo_vehiculo);
                ultimoPunto.EquipoVehiculo.Vehiculo = EntitiesMap.GetVehiculo(vehiculo);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally
            {
                CloseDBConnection();
            }
            return ultimoPunto;
        }

        public SFGuardUser GetSfGuardUser(SessionInformation Session) {
            ProcessSession(Session);
            SFGuardUser result = new SFGuardUser();
            try
            {
                MySqlConnection conn = OpenDBConnection();
                modEntitiesAlrero.token Token = new modEntitiesAlrero.token();
                // Same chain as elsewhere: token GUID to user_id, then the user row, which is
                // mapped as the result.
                Token.FillByTokenGuid(Session.TokenGuid, ref conn);
                modEntitiesAlrero.sf_guard_user User = new modEntitiesAlrero.sf_guard_user();
                User.FillBysf_guard_user(Token.user_id, ref conn);
                result = EntitiesMap.GetSFGuardUser(User);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally {
                CloseDBConnection();
            }
            return result;
        }

        public EquipoVehiculos GetEquipoVehiculos(SessionInformation Session)
        {
            ProcessSession(Session);
            // Items is created before the try, so the caller gets an empty list rather than null
            // when the client has no vehicles or a handled error occurs.
            EquipoVehiculos result = new EquipoVehiculos { Items = new List<EquipoVehiculo>() };
            try
            {
                MySqlConnection conn = OpenDBConnection();
                modEntitiesAlrero.token Token = new modEntitiesAlrero.token();
                Token.FillByTokenGuid(Session.TokenGuid, ref conn);
                modEntitiesAlrero.sf_guard_user User = new modEntitiesAlrero.sf_guard_user();
                User.FillBysf_guard_user(Token.user_id, ref conn);
                foreach (modEntitiesAlrero.vehiculo item in User.Cliente.lstVehiculo)
                {
                    // Each vehicle contributes the equipo_vehiculo held in its
                    // vEquipoVehiculoActual, one entry per vehicle in lstVehiculo.
                    result.Items.Add(EntitiesMap.GetEquipoVehiculo(item.vEquipoVehiculoActual));
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally
            {
                CloseDBConnection();
            }
            return result;
        }

        public Alertas GetAlertas(SessionInformation Session)
        {
            ProcessSession(Session);
            Alertas result = new Alertas();
            try
            {
                MySqlConnection conn = OpenDBConnection();
                // The session is used only for validation here; the alert list is not narrowed by
                // the session's user or client.
                result = EntitiesMap.GetAlertas(modEntitiesAlrero.alerta.FillList(ref conn));
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally {
                CloseDBConnection();
            }
            return result;
        }

        public Alertas GetAlertasByAlarmaId(int AlarmaId, SessionInformation Session)
        {
            ProcessSession(Session);
            Alertas result = new Alertas();
            try
            {
                MySqlConnection conn = OpenDBConnection();
                // Same as GetAlertas, but the entity layer selects only alerts for the given
                // AlarmaId.
                result = EntitiesMap.GetAlertas(modEntitiesAlrero.alerta.FillListByAlarma(AlarmaId, ref conn));
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally {
                CloseDBConnection();
            }
            return result;
        }

        public Vehiculo GetVehiculoByVehiculoId(int VehiculoId, SessionInformation Session)
        {
            ProcessSession(Session);
            Vehiculo result = new Vehiculo();
            try
            {
                MySqlConnection conn = OpenDBConnection();
                modEntitiesAlrero.vehiculo vehiculo = new modEntitiesAlrero.vehiculo();
                vehiculo.FillByvehiculo(VehiculoId, ref conn);
                result = EntitiesMap.GetVehiculo(vehiculo);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally {
                CloseDBConnection();
            }
            return result;
        }

        public Vehiculos GetVehiculosByClienteLogin(SessionInformation Session)
        {
            ProcessSession(Session);
            Vehiculos result = new Vehiculos { Items = new List<Vehiculo>() };
            try
            {
                MySqlConnection conn = OpenDBConnection();
                modEntitiesAlrero.token Token = new modEntitiesAlrero.token();
                Token.FillByTokenGuid(Session.TokenGuid, ref conn);
                modEntitiesAlrero.sf_guard_user User = new modEntitiesAlrero.sf_guard_user();
                User.FillBysf_guard_user(Token.user_id, ref conn);
                // Vehicles come from the client linked to the session's user, so a caller only
                // sees their own client's vehicles.
                foreach (modEntitiesAlrero.vehiculo item in User.Cliente.lstVehiculo)
                {
                    result.Items.Add(EntitiesMap.GetVehiculo(item));
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally
            {
                CloseDBConnection();
            }
            return result;
        }

        public VehiculoTipos GetVehiculoTipos(SessionInformation Session)
        {
            ProcessSession(Session);
            VehiculoTipos result = new VehiculoTipos();
            try
            {
                MySqlConnection conn = OpenDBConnection();
                // The vehicle type list does not depend on the session's user; the session only
                // gates access.
                result = EntitiesMap.GetVehiculoTipos(modEntitiesAlrero.vehiculo_tipo.FillList(ref conn));
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally {
                CloseDBConnection();
            }
            return result;
        }

        public UltimoPuntos GetUltimosPuntos(SessionInformation Session)
        {
            ProcessSession(Session);
            UltimoPuntos result = new UltimoPuntos();
            try
            {                
                MySqlConnection conn = OpenDBConnection();                
                // The flat list is mapped first, and each mapped item is then enriched in place
                // inside the loop.
                result = EntitiesMap.GetUltimoPuntos(modEntitiesAlrero.ultimo_punto.FillList(ref conn));
                foreach (UltimoPunto item in result.Items)
            {
                    // Fresh entity objects are created on each pass so no field filled for one
                    // point carries over to the next.
                    modEntitiesAlrero.equipo_vehiculo equipo_vehiculo = new modEntitiesAlrero.equipo_vehiculo();
                    modEntitiesAlrero.vehiculo vehiculo = new modEntitiesAlrero.vehiculo();
                    modEntitiesAlrero.cliente cliente = new modEntitiesAlrero.cliente();
                    modEntitiesAlrero.chip chip = new modEntitiesAlrero.chip();
                    modEntitiesAlrero.entidad entidad = new modEntitiesAlrero.entidad();
                    // Each fill is keyed by the one before: point to equipo_vehiculo, to vehiculo,
                    // to cliente, to entidad; the chip is keyed by the point. N points therefore
                    // cost five further fill calls each.
                    equipo_vehiculo.FillByequipo_vehiculo(item.EquipoVehiculoId, ref conn);
                    vehiculo.FillByvehiculo(equipo_vehiculo.vehiculo_id, ref conn);
                    chip.FillByEquipoVehiculo(item.EquipoVehiculoId, ref conn);
                    cliente.FillBycliente(vehiculo.cliente_id, ref conn);
                    entidad.FillByentidad(cliente.entidad_id, ref conn);
                    // Assignment order matters: EquipoVehiculo must exist before Vehiculo is set
                    // on it, and Vehiculo before its cliente and Entidad.
                    item.EquipoVehiculo = EntitiesMap.GetEquipoVehiculo(equipo_vehiculo);
                    item.EquipoVehiculo.Vehiculo = EntitiesMap.GetVehiculo(vehiculo);
                    item.EquipoVehiculo.Chip = EntitiesMap.GetChip(chip);
                    item.EquipoVehiculo.Vehiculo.cliente = EntitiesMap.GetCliente(cliente);
                    item.EquipoVehiculo.Vehiculo.cliente.Entidad = EntitiesMap.GetEntidad(entidad);
            }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally {
                CloseDBConnection();
            }
            return result;
        }

        public Chip GetChip(Int32 ChipID, SessionInformation Session)
        {
            ProcessSession(Session);
            Chip result = new Chip();
            try
            {
                MySqlConnection conn = OpenDBConnection();
                modEntitiesAlrero.chip chip = new modEntitiesAlrero.chip();
                chip.FillBychip(ChipID, ref conn);
                result = EntitiesMap.GetChip(chip);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally {
                CloseDBConnection();
            }
            return result;
        }

        public Chip GetChipByEquipoVehiculo(Int32 EquipoVehiculoID, SessionInformation Session)
        {
            ProcessSession(Session);
            Chip result = new Chip();
            try
            {
                MySqlConnection conn = OpenDBConnection();
                modEntitiesAlrero.chip chip = new modEntitiesAlrero.chip();
                chip.FillByEquipoVehiculo(EquipoVehiculoID, ref conn);
                result = EntitiesMap.GetChip(chip);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally {
                CloseDBConnection();
            }
            return result;
        }

        public EquipoVehiculo GetEquipoVehiculoId(Int32 Id, SessionInformation Session) {
            ProcessSession(Session);
            EquipoVehiculo result = new EquipoVehiculo();
            try
            {
                MySqlConnection conn = OpenDBConnection();
                modEntitiesAlrero.equipo_vehiculo equipoVehiculo = new modEntitiesAlrero.equipo_vehiculo();
                equipoVehiculo.FillByequipo_vehiculo(Id, ref conn);
                result = EntitiesMap.GetEquipoVehiculo(equipoVehiculo);
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            finally
            {
                CloseDBConnection();
            }
            return result;
        }

        private MySqlConnection OpenDBConnection(string connectionProfile= "connectionProfileUser")
        {
            // Reads the section "connectionStringGroup/" plus the profile name, which defaults to
            // connectionProfileUser.
            IDictionary ProfileConnection = (IDictionary)ConfigurationManager.GetSection("connectionStringGroup/" + connectionProfile);
            // The static credentials are written on every call, before getConn is touched, so the
            // connection is built from the current profile's values.
            modEntitiesAlrero.ClsVariablesSesion.DbDomain = (String)ProfileConnection["DbDomain"];
            modEntitiesAlrero.ClsVariablesSesion.Db = (String)ProfileConnection["Db"];
            modEntitiesAlrero.ClsVariablesSesion.DbUser = (String)ProfileConnection["DbUser"];
            modEntitiesAlrero.ClsVariablesSesion.DbPass = (String)ProfileConnection["DbPass"];
            // It is opened only when Closed, so a connection that IsTokenValid already opened
            // earlier in the same request is simply returned.
            if (modEntitiesAlrero.ClsVariablesSesion.Instancia.getConn.State == System.Data.ConnectionState.Closed)
            {
                modEntitiesAlrero.ClsVariablesSesion.Instancia.getConn.Open();
            }
            return modEntitiesAlrero.ClsVariablesSesion.Instancia.getConn;
        }

        private void CloseDBConnection()
        {
            // ADO.NET allows Close on an already closed connection without throwing, so the extra
            // closes on error paths do not fail.
            modEntitiesAlrero.ClsVariablesSesion.Instancia.getConn.Close();
        }

        private void ProcessSession(SessionInformation Session) {
            ProcessSession(Session, true);
        }

        /// <summary>
        /// With CheckSession false it returns without touching the database at all.
        /// </summary>
        private void ProcessSession(SessionInformation Session, Boolean CheckSession) {
            if (CheckSession && !IsTokenValid(Session))
            {
                // IsTokenValid leaves the connection open, and this throw happens before the
                // callers' try/finally, so the connection is closed here first.
                CloseDBConnection();
                throw new Alrero.Exceptions.InvalidSessionException();
            }
        }

        private bool IsTokenValid(SessionInformation Session)
        {
            bool result = true;
            DateTime LoginDateTime = DateTime.Now;
            modEntitiesAlrero.token Token = new modEntitiesAlrero.token();
            // The connection opened here is not closed in this method; the caller's finally block
            // or ProcessSession closes it.
            MySqlConnection conn = OpenDBConnection();
            MySqlTransaction trans = null;
            try
            {
                Token.FillByTokenGuid(Session.TokenGuid, ref conn);
                // An id above zero means FillByTokenGuid found a row; an unknown GUID leaves it
                // unset and the token is rejected.
                if (Token != null && Token.id > 0)
                {
                    IDictionary conf = (IDictionary)ConfigurationManager.GetSection("securityLoginCofig");
                    int TimeoutUpdate = Int32.Parse( (String)conf["LoginSessionTimeout"] );
                    bool CheckIPAddress = bool.Parse((String)conf["CheckIPAddress"]);
                    // A token is valid up to and including its date_thru.
                    result =  LoginDateTime <= Token.date_thru;
                    if (result && CheckIPAddress) {
                        // When CheckIPAddress is true, the request IP must match the IP stored at
                        // login after trimming, compared case-sensitively.
                        result = Session.IPAddress.Trim().Equals(Token.ip_address.Trim());
                    }
                    if (result) {
                        // The token is renewed only when less than half the timeout remains.
                        // Example with timeout 20 and date_thru 10:40: at 10:25 the threshold
                        // 10:30 is not reached, but at 10:32 date_thru moves to 10:52. Integer
                        // division makes 15 yield 7 minutes.
                        if (LoginDateTime > Token.date_thru.AddMinutes(-TimeoutUpdate / 2))
                {
                            Token.date_thru = LoginDateTime.AddMinutes(TimeoutUpdate);
                            Token.Update(ref conn, ref trans);
                        }
                    }
                }
                else {
                    result = false;
                }
            }
            catch (Exception)
            {
                // Rethrows with the stack intact; since ProcessSession runs outside the callers'
                // try, these errors skip ProcessException.
                throw;
            }
            return result;
        }

        private bool VerifyPassword(string UserName, string Password, modEntitiesAlrero.sf_guard_user User) {
            bool result = false;
            string algorithm = User.algorithm;
            // An empty algorithm is treated as sha1; any other algorithm name always fails
            // verification.
            if (String.IsNullOrEmpty(User.algorithm))
            {
                algorithm = "sha1";
            }
            if (algorithm == "sha1")
            {
                // Hashes the salt followed by the password and compares the result ordinally with
                // the stored value, so the stored hash must be lowercase hex to match.
                if (String.Compare(GetSHA1HashData(User.salt + Password), User.password) == 0)
                {
                    result = true;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        private string GetSHA1HashData(string data)
        {
            SHA1 sha1 = SHA1.Create();
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] stream = null;
            StringBuilder sb = new StringBuilder();
            // The input is encoded with ASCIIEncoding before hashing; this byte form is what the
            // stored hash is compared against.
            stream = sha1.ComputeHash(encoding.GetBytes(data));
            for (int i = 0; i < stream.Length; i++)
                sb.AppendFormat("{0:x2}", stream[i]);
            return sb.ToString();
        }
        
        /// <summary>
        /// Nothing is released here; the connection belongs to ClsVariablesSesion, not to this
        /// instance.
        /// </summary>
        public void Dispose() {        
            
        }

        private void ProcessException(Exception ex) {
            Exception exPublic;
            // A true return means the policy recommends rethrowing, and the exception from the out
            // parameter is thrown. A false return lets the caller continue and return its default
            // result.
            if (EnterpriseLibraryContainer.Current.GetInstance<ExceptionManager>().HandleException(ex, "ServicesPolicy", out exPublic))
            {
                throw exPublic;
            }
        }
    }
}
