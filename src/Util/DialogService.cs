/*
 * Shows alert dialogs on the current main page and short or long platform messages, with button
 * captions taken from AppLang. The two Task-returning methods give true when the first button (OK
 * or Yes) is pressed and false for the second. MostrarMensagem is async void, so callers cannot
 * await it or catch its failures. MsgLong and MsgShort look up an IMessage implementation through
 * DependencyService on every call.
 */
using BrileRen.Lang;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrileRen.Util
{
    public class DialogService
    {
        public static async Task<bool> MostrarAlertaAsync(string titulo, string mensagem)
        {
            return await Application.Current.MainPage.DisplayAlert(titulo,
                                                                            mensagem,
                                                                            AppLang.OK,
                                                                            AppLang.Cancel);
        }
        public static async Task<bool> MostrarAlertaYesNotAsync(string titulo, string mensagem)
        {
            return await Application.Current.MainPage.DisplayAlert(titulo,
                                                                            mensagem,
                                                                            AppLang.Yes,
                                                                            AppLang.Not);
        }
        /// <summary>
        /// Fire-and-forget: the method returns at the first await, so code after the call runs
        /// while the alert is still open.
        /// </summary>
        public static async void MostrarMensagem(string titulo, string mensagem)
        {
            await Application.Current.MainPage.DisplayAlert(titulo,
                                                                     mensagem,
                                                                     AppLang.OK);
        }
        #region MSG 
        /// <summary>
        /// Each call resolves the platform IMessage service again and passes the text straight
        /// through to it.
        /// </summary>
        public static void MsgLong(string Mensage)
        {
            DependencyService.Get<IMessage>().LongAlert(Mensage);
        }

        public static void MsgShort(string Mensage)
        {
            DependencyService.Get<IMessage>().ShortAlert(Mensage);
        }
        #endregion
    }
}
