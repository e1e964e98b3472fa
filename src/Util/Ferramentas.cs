/*
 * Sends JSON requests through one shared HttpClient, blocking until each reply arrives. A sign-in
 * reply's auth header is stored through ConfigDataAccess, and identified requests read it back and
 * send its client, access-token and uid values.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using BrileRen.Database;
using BrileRen.Models;
using BrileRen.Services;

namespace BrileRen.Util
{
    public class Ferramentas
    {
        /// <summary>
        /// Shared by all requests so that each call does not create its own client.
        /// </summary>
        static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// The auth header the server sent with a sign-in.
        /// </summary>
        public static Header GerarHeader(HttpResponseMessage resposta)
        {
            // A missing response header gives null; when a header has several values, only the
            // first is kept.
            string Valor(string nome) => resposta.Headers.TryGetValues(nome, out var valores) ? valores.FirstOrDefault() : null;
            // A missing or non-numeric expiry leaves expiry at 0.
            int.TryParse(Valor("expiry"), out int expiry);
            return new Header
            {
                client = Valor("client"),
                access_token = Valor("access-token"),
                uid = Valor("uid"),
                expiry = expiry
            };
        }

        public static void SetHeader(HttpResponseMessage resposta)
        {
            new ConfigDataAccess().GravarHeader(GerarHeader(resposta));
        }

        public static void SetUsuarioLogado(UsuarioLogado usuario)
        {
            new ConfigDataAccess().AlterarUsuario(usuario);
        }

        /// <summary>
        /// GET, identified with the stored auth header when there is one.
        /// </summary>
        public static HttpResponseMessage GetHeader(string url)
        {
            // Returns the whole response and leaves the status code for the caller to check.
            return Client.SendAsync(Request(HttpMethod.Get, url, true)).GetAwaiter().GetResult();
        }

        public static string PostHeader(string url, string json)
        {
            return Post(url, json, true);
        }

        public static string PostHeaderAnonymous(string url, string json)
        {
            return Post(url, json, false);
        }

        public static string SetImgLogin()
        {
            // Picks the login or logout icon from whether a stored user has a username.
            return LoginService.UserIsLoggedIn() ? "interna_menu_logout.png" : "icone_login.png";
        }

        static string Post(string url, string json, bool identify)
        {
            HttpRequestMessage request = Request(HttpMethod.Post, url, identify);
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            // Blocks the calling thread until the response arrives.
            HttpResponseMessage resposta = Client.SendAsync(request).GetAwaiter().GetResult();
            // The body is read whatever the status code, so error replies reach the caller as
            // text.
            return resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        static HttpRequestMessage Request(HttpMethod method, string url, bool identify)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, url);
            request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            // When identify is false an empty Header is used, so the request carries no auth
            // values.
            Header header = identify ? new ConfigDataAccess().LerHeader() : new Header();
            // The three auth values are added only when a token is stored.
            if (header.access_token != null)
            {
                request.Headers.Add("client", header.client);
                request.Headers.Add("access-token", header.access_token);
                request.Headers.Add("uid", header.uid);
            }
            return request;
        }
    }
}
