/*
 * Wraps the REST calls of the app, all made through one shared static HttpClient against the base
 * URL from GetUrlBase. Post is the common path for JSON sends: it resets the client's default
 * headers through SetDefaultHeaders, optionally adds the stored credentials, and hands back the
 * response only on 200 or 201. The list getters and the sign-in posts use the same client without
 * resetting headers, so they carry whatever defaults the last Post left. The authenticated and
 * anonymous report calls go through Ferramentas instead. Sign-in persists the returned user and
 * credential header through ConfigDataAccess, which SetDefaultHeaders and GetHeaders later read
 * back.
 */
using BrileRen.Models;
using BrileRen.Database;
using BrileRen.Util;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BrileRen.Lang;
using System.Net;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;

namespace BrileRen.Services
{
    public class ServiceWS
    {
        /// <summary>
        /// Every method here shares this instance, and default headers live on it, so each Post
        /// changes the headers sent by every later request on it.
        /// </summary>
        public static HttpClient ClientHttp = new HttpClient();

        /// <summary>
        /// Returns BRILEREN_API_URL when that variable is set, otherwise the built-in host. Every
        /// endpoint path appended to it begins with a slash, so a value ending in a slash yields a
        /// double slash.
        /// </summary>
        public static string GetUrlBase()
        {
            string HOST = "https://reports.example/api/v1";            
            return Environment.GetEnvironmentVariable("BRILEREN_API_URL") ?? HOST;
        }

        /// <summary>
        /// Posts content and returns the response only for 200 OK or 201 Created. Any other status,
        /// 204 included, and any thrown exception show the connection alert and yield null, so
        /// callers test for null instead of catching.
        /// </summary>
        public static async Task<HttpResponseMessage> Post(string URL, StringContent content, bool identify)
        {
            // This must run before PostAsync, because the Accept and credential headers are read
            // from the client's defaults, not from the content.
            SetDefaultHeaders(identify);
            try
            {
                HttpResponseMessage resposta = await ClientHttp.PostAsync(URL, content);

                if (resposta.StatusCode == HttpStatusCode.OK || resposta.StatusCode == HttpStatusCode.Created)
                {
                    return resposta;
                }
                else
                {
                    DialogService.MostrarMensagem(AppLang.Alert, AppLang.Conexao);
                }
            }
            catch
            {
                DialogService.MostrarMensagem(AppLang.Alert, AppLang.Conexao);
            }
            return null;
        }
        
        /// <summary>
        /// Serializes the PostRelprev as UTF-8 JSON, posts it to the caller's URL and parses the
        /// reply as a Relprev; a null from Post passes through as null.
        /// </summary>
        public static async Task<Relprev> SendRelprev(string URL, PostRelprev relprev, bool identify)
        {
            StringContent content = new StringContent(JsonConvert.SerializeObject(relprev), Encoding.UTF8, "application/json");
            HttpResponseMessage resposta = await Post(URL, content, identify);
            if (resposta != null)
                return JsonConvert.DeserializeObject<Relprev>(await resposta.Content.ReadAsStringAsync());
            else
                return null;
        }

        /// <summary>
        /// Posts the whole card to /sms_cards without credentials; returns null when Post rejected
        /// or failed, otherwise the server's copy of the card.
        /// </summary>
        public static async Task<SmsCard> SendSMSCard(SmsCard card)
        {
            string url = ServiceWS.GetUrlBase() + "/sms_cards";
            StringContent content = new StringContent(JsonConvert.SerializeObject(card), System.Text.Encoding.UTF8, "application/json");
            HttpResponseMessage resposta = await Post(url, content, false);
            if (resposta != null)
                return JsonConvert.DeserializeObject<SmsCard>(await resposta.Content.ReadAsStringAsync());
            else
                return null;
        }

        /// <summary>
        /// Posts to /sms_cards/{id} with credentials; for example, id 42 gives base +
        /// "/sms_cards/42", and an unset id of 0 gives "/sms_cards/0".
        /// </summary>
        public static async Task<SmsCard> EditSMSCard(SmsCard card)
        {
            string url = ServiceWS.GetUrlBase() + "/sms_cards/" + card.id.ToString();
            StringContent content = new StringContent(JsonConvert.SerializeObject(card), System.Text.Encoding.UTF8, "application/json");
            HttpResponseMessage resposta = await Post(url, content, true);
            if (resposta != null)
                return JsonConvert.DeserializeObject<SmsCard>(await resposta.Content.ReadAsStringAsync());
            else
                return null;
        }

        /// <summary>
        /// Re-adds Accept: application/json after clearing. With identify, the stored Header's
        /// client, access_token and uid become the client, access-token and uid headers; expiry is
        /// left out.
        /// </summary>
        static void SetDefaultHeaders(bool identify)
        {
            // Clearing first keeps an anonymous Post from resending credentials added by an
            // earlier identified one, and keeps repeated calls from piling values onto the same
            // header names.
            ClientHttp.DefaultRequestHeaders.Clear();
            ClientHttp.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            if (identify)
            {
                ConfigDataAccess conf = new ConfigDataAccess();
                Header header = conf.LerHeader();
                ClientHttp.DefaultRequestHeaders.Add("client", header.client);
                ClientHttp.DefaultRequestHeaders.Add("access-token", header.access_token);
                ClientHttp.DefaultRequestHeaders.Add("uid", header.uid);
            }
        }

        /// <summary>
        /// Builds header name and value pairs without touching the client: Content-Type and Accept
        /// as application/json, plus client, access-token and uid from the stored Header when
        /// identify is true. Each call returns a fresh dictionary.
        /// </summary>
        public static Dictionary<string, string> GetHeaders(bool identify)
        {
            if (identify)
            {
                ConfigDataAccess conf = new ConfigDataAccess();
                Header header = conf.LerHeader();
                return new Dictionary<string, string>()
                {
                    { "Content-Type", "application/json" },
                    { "Accept", "application/json" },
                    { "client", header.client },
                    { "access-token", header.access_token },
                    { "uid", header.uid },
                };
            }
            else
                return new Dictionary<string, string>()
                {
                    { "Content-Type", "application/json" },
                    { "Accept", "application/json" },
                };
        }

        /// <summary>
        /// Signs in synchronously by posting username and password as form fields to /auth/sign_in,
        /// which blocks the calling thread until the reply arrives. There are three outcomes: null
        /// when the request throws, an empty UsuarioLogado (id 0, null strings) for any status
        /// other than 200, and the parsed user on success.
        /// </summary>
        public static UsuarioLogado GetUsuarioLogado(UsuarioLogado usuarioLogado)
        {            
            string URL = GetUrlBase() + "/auth/sign_in";
            UsuarioLogado user = new UsuarioLogado();
            FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("login", usuarioLogado.username),
                    new KeyValuePair<string, string>("password", usuarioLogado.password)
                });

            HttpResponseMessage resposta = null;

            try
            {
                resposta = ClientHttp.PostAsync(URL, content).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                return null;
            }

            // On 200 the user is rebuilt from the body with its password set from the input,
            // handed to Ferramentas, and then written together with the header built from the
            // response through ConfigDataAccess.
            if (resposta.StatusCode == HttpStatusCode.OK)
            {
                user = JsonConvert.DeserializeObject<UsuarioLogado>(resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                user.password = usuarioLogado.password;
                Ferramentas.SetUsuarioLogado(user);
                Ferramentas.SetHeader(resposta);

                Header hd = Ferramentas.GerarHeader(resposta);

                new ConfigDataAccess().AlterarUsuario(user);
                new ConfigDataAccess().GravarHeader(hd);

                return user;
            }
            return new UsuarioLogado();
        }
        /// <summary>
        /// Sends the same sign-in request as GetUsuarioLogado but reports only true or false. A
        /// thrown request shows the connection alert and returns false; any status other than 200
        /// returns false without an alert. On success it stores the header and then the user, and
        /// unlike GetUsuarioLogado it does not call Ferramentas.SetUsuarioLogado or SetHeader.
        /// </summary>
        public static bool Logar(UsuarioLogado usuarioLogado)
        {
            UsuarioLogado user = new UsuarioLogado();
            string URL = GetUrlBase() + "/auth/sign_in";

            FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("login", usuarioLogado.username),
                    new KeyValuePair<string, string>("password", usuarioLogado.password)
                });

            HttpResponseMessage resposta = null;
            try
            {
                resposta = ClientHttp.PostAsync(URL, content).GetAwaiter().GetResult();
            }
            catch 
            {
                DialogService.MostrarMensagem(AppLang.Alert, AppLang.Conexao);
                return false;
            }

            if (resposta.StatusCode == HttpStatusCode.OK)
            {
                user = JsonConvert.DeserializeObject<UsuarioLogado>(resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                user.password = usuarioLogado.password;

                Header hd = Ferramentas.GerarHeader(resposta);

                new ConfigDataAccess().GravarHeader(hd);
                new ConfigDataAccess().AlterarUsuario(user);

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Fetches configuration/bases.json asynchronously. A thrown request is folded into
        /// BadRequest so that one status check covers both failure kinds, and any status other than
        /// 200 gives null.
        /// </summary>
        public static async Task<List<Bases>> GetListBases()
        {
            string URL = GetUrlBase() + "/configuration/bases.json";

            HttpResponseMessage resposta = new HttpResponseMessage();
            HttpStatusCode status;

            try
            {
                resposta = await ClientHttp.GetAsync(URL);
                status = resposta.StatusCode;
            }
            catch
            {
                status = HttpStatusCode.BadRequest;
            }
            if (status == HttpStatusCode.OK)
            {
                var conteudo = await resposta.Content.ReadAsStringAsync();
                // A body of one character or less gives null; "[]" has length 2, so an empty array
                // still parses to an empty list rather than null.
                if (conteudo.Length > 1)
                {
                    return JsonConvert.DeserializeObject<List<Bases>>(conteudo);
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Follows the same pattern as GetListBases, for configuration/aircrafts.json.
        /// </summary>
        public static async Task<List<Aircrafts>> GetListAircraft()
        {
            string URL = GetUrlBase() + "/configuration/aircrafts.json";

            HttpResponseMessage resposta = new HttpResponseMessage();
            HttpStatusCode status;

            try
            {
                resposta = await ClientHttp.GetAsync(URL);
                status = resposta.StatusCode;
            }
            catch
            {
                status = HttpStatusCode.BadRequest;
            }
            if (status == HttpStatusCode.OK)
            {
                var conteudo = await resposta.Content.ReadAsStringAsync();
                // The threshold here is 2, so "[]" gives null instead of an empty list, and only a
                // body of three or more characters is parsed.
                if (conteudo.Length > 2)
                {
                    return JsonConvert.DeserializeObject<List<Aircrafts>>(conteudo);
                }
                else
                    return null;
            }
            else
                return null;
        }
        /// <summary>
        /// Follows the same pattern for configuration/operators.json; with the &gt; 1 test, an
        /// empty array "[]" parses to an empty list.
        /// </summary>
        public static async Task<List<Operator>> GetListOperators()
        {
            string URL = GetUrlBase() + "/configuration/operators.json";

            HttpResponseMessage resposta = new HttpResponseMessage();
            HttpStatusCode status;

            try
            {
                resposta = await ClientHttp.GetAsync(URL);
                status = resposta.StatusCode;
            }
            catch
            {
                status = HttpStatusCode.BadRequest;
            }
            if (status == HttpStatusCode.OK)
            {
                var conteudo = await resposta.Content.ReadAsStringAsync();
                if (conteudo.Length > 1)
                {
                    return JsonConvert.DeserializeObject<List<Operator>>(conteudo);
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Follows the same pattern for configuration/contractors.json, also with the &gt; 1 test,
        /// so "[]" yields an empty list.
        /// </summary>
        public static async Task<List<Contractor>> GetListContractors()
        {
            string URL = GetUrlBase() + "/configuration/contractors.json";

            HttpResponseMessage resposta = new HttpResponseMessage();
            HttpStatusCode status;

            try
            {
                resposta = await ClientHttp.GetAsync(URL);
                status = resposta.StatusCode;
            }
            catch
            {
                status = HttpStatusCode.BadRequest;
            }
            if (status == HttpStatusCode.OK)
            {
                var conteudo = await resposta.Content.ReadAsStringAsync();
                if (conteudo.Length > 1)
                {
                    return JsonConvert.DeserializeObject<List<Contractor>>(conteudo);
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// A synchronous variant for configuration/units, with no .json suffix: the caller's thread
        /// blocks on both the request and the body read, and "[]" or anything shorter yields null.
        /// </summary>
        public static List<Unit> GetListUnits()
        {
            string URL = GetUrlBase() + "/configuration/units";

            HttpStatusCode status;
            HttpResponseMessage resposta = new HttpResponseMessage();

            try
            {
                resposta = ClientHttp.GetAsync(URL).GetAwaiter().GetResult();
                status = resposta.StatusCode;
            }
            catch
            {
                status = HttpStatusCode.BadRequest;
            }
            if (status == HttpStatusCode.OK)
            {
                var conteudo = resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (conteudo.Length > 2)
                {
                    return JsonConvert.DeserializeObject<List<Unit>>(conteudo);
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Gets /relprevs.json through Ferramentas.GetHeader and returns null for any status other
        /// than 200 or for a body of "[]" or shorter; an exception from GetHeader propagates to the
        /// caller.
        /// </summary>
        public static ObservableCollection<Relprev> GetListRelprev()
        {
            HttpResponseMessage resposta = Ferramentas.GetHeader(ServiceWS.GetUrlBase() + "/relprevs.json");

            if (resposta.StatusCode == HttpStatusCode.OK)
            {
                var conteudo = resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (conteudo.Length > 2)
                {
                    return JsonConvert.DeserializeObject<ObservableCollection<Relprev>>(conteudo);
                }
                else
                    return null;
            }
            else
                return null;
        }
        /// <summary>
        /// Builds a filtered list: each non-empty argument becomes an escaped query parameter, and
        /// the two are always joined by '&amp;'. For words "engine fire" and code "", the URL ends
        /// "relprevs.json?keyword=engine%20fire&amp;"; with both empty it ends "?&amp;". Only the
        /// body read is awaited, and the GetHeader call itself runs synchronously.
        /// </summary>
        public static async Task<ObservableCollection<Relprev>> GetListRelprev(string words, string code)
        {
            string wordsS = "";
            string codeS = "";
            if (!string.IsNullOrEmpty(words))
                wordsS = "keyword=" + Uri.EscapeDataString(words);
            if (!string.IsNullOrEmpty(code))
                codeS = "cod_uniq=" + Uri.EscapeDataString(code);
            HttpResponseMessage resposta = Ferramentas.GetHeader(ServiceWS.GetUrlBase() + "/relprevs.json?" + wordsS + "&" + codeS);

            if (resposta.StatusCode == HttpStatusCode.OK)
            {
                var conteudo = await resposta.Content.ReadAsStringAsync();
                if (conteudo.Length > 2)
                {
                    return JsonConvert.DeserializeObject<ObservableCollection<Relprev>>(conteudo);
                }
                else
                    return null;
            }
            else
                return null;
        }
        /// <summary>
        /// Posts {"hash_ids": [...]} anonymously to relprevs/anonymous_index.json and parses the
        /// reply; any exception from the post or the parse yields an empty collection.
        /// </summary>
        public static ObservableCollection<Relprev> GetListRelprevAnonymous(List<string> hash_ids)
        {
            string URL = GetUrlBase() + "/relprevs/anonymous_index.json";
            ListHash_Ids list = new ListHash_Ids();
            list.hash_ids = hash_ids;
            string JSon = JsonConvert.SerializeObject(list);
            try
            {
                string conteudo = Ferramentas.PostHeaderAnonymous(URL, JSon);
                return JsonConvert.DeserializeObject<ObservableCollection<Relprev>>(conteudo);
            }
            catch
            {
                return new ObservableCollection<Relprev>();
            }
        }
        /// <summary>
        /// Looks up one report by posting {"hash_id": ...} to relprevs/search.json. The two try
        /// blocks keep the failures apart: a failed post gives null, while a reply that does not
        /// parse as a Relprev gives an empty Relprev.
        /// </summary>
        public static Relprev GetRelprevAnonymous(string hash_id)
        {
            string URL = GetUrlBase() + "/relprevs/search.json";
            Hash_Id _hash_id = new Hash_Id();
            _hash_id.hash_id = hash_id;
            string JSon = JsonConvert.SerializeObject(_hash_id);
            string conteudo;
            try
            {
                conteudo = Ferramentas.PostHeaderAnonymous(URL, JSon);
            }
            catch
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<Relprev>(conteudo);
            }
            catch
            {
                return new Relprev();
            }
        }

        /// <summary>
        /// Fetches a card by hash through Ferramentas.GetHeader and adds user_id only when it is
        /// non-zero: hash "abc" with user 7 gives "/sms_cards/abc?user_id=7", and with user 0 just
        /// "/sms_cards/abc". A thrown request, a non-2xx status or a body that does not parse each
        /// return null; unlike Post, any 2xx code is accepted.
        /// </summary>
        public static SmsCardEdit GetSmsCard(string hash_id, int user_id)
        {
            string URL = GetUrlBase() + "/sms_cards/" + hash_id;
            if (user_id != 0)
                URL += "?user_id=" + user_id.ToString();
            HttpResponseMessage resposta;
            try
            {
                resposta = Ferramentas.GetHeader(URL);                
            }
            catch
            {
                return null;
            }
            if (!resposta.IsSuccessStatusCode)
                return null;
            try
            {
                return JsonConvert.DeserializeObject<SmsCardEdit>(resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches configuration/testimonies.json synchronously, folding exceptions into BadRequest
        /// in the same way. Any non-empty body is parsed, so "[]" yields an empty list and only an
        /// empty body gives null.
        /// </summary>
        public static List<Testimony> GetTestimonies()
        {
            string URL = GetUrlBase() + "/configuration/testimonies.json";

            HttpResponseMessage resposta = new HttpResponseMessage();
            HttpStatusCode status;

            try
            {
                resposta = ClientHttp.GetAsync(URL).GetAwaiter().GetResult();
                status = resposta.StatusCode;
            }
            catch
            {
                status = HttpStatusCode.BadRequest;
            }
            if (status == HttpStatusCode.OK)
            {
                var conteudo = resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (conteudo.Length > 0)
                {
                    return JsonConvert.DeserializeObject<List<Testimony>>(conteudo);
                }
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Sends a comment for the report with hash Has_id, through Ferramentas.PostHeader when
        /// IsLoged is true and PostHeaderAnonymous otherwise. An empty reply gives null; any other
        /// reply is parsed as a Relprev.
        /// </summary>
        public static Relprev EnviarComemnts(string Comentarios, string Has_id, bool IsLoged)
        {
            string URL = GetUrlBase() + "/comments.json";
            Comments comments = new Comments();
            comments.description = Comentarios;
            comments.hash_id = Has_id;
            // Only description and hash_id are set, so Json.NET writes user as null and created_at
            // as 0001-01-01T00:00:00 in the body.
            string JSon = JsonConvert.SerializeObject(comments);
            string Resposta;
            if (IsLoged)
            {
                Resposta = Ferramentas.PostHeader(URL, JSon);
            }
            else
                Resposta = Ferramentas.PostHeaderAnonymous(URL, JSon);
            if (Resposta.Length > 0)
            {
                return JsonConvert.DeserializeObject<Relprev>(Resposta);
            }
            else
                return null;
        }
    }
}
