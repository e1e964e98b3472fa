using BrileRen.Database;
using BrileRen.Models;

namespace BrileRen.Services
{
    public class LoginService
    {
        /// <summary>
        /// Signs in on the server; on success the user and its auth header are stored.
        /// </summary>
        public static bool Login(UsuarioLogado usuario)
        {
            return ServiceWS.Logar(usuario);
        }

        public static void Logout()
        {
            ConfigDataAccess conf = new ConfigDataAccess();
            conf.AlterarUsuario(new UsuarioLogado());
            conf.GravarHeader(new Header());
        }

        public static bool UserIsLoggedIn()
        {
            return new ConfigDataAccess().GetUsuario().username != null;
        }
    }
}
