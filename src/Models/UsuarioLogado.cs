/*
 * Holds the signed-in user as parsed from the sign_in response. username and password are the
 * values the login form posts; after a successful sign-in, password is set from the value entered
 * and stored through ConfigDataAccess.
 */
using System;
using Xamarin.Forms;

namespace BrileRen.Models
{
    public class UsuarioLogado
    {
        public int id { get; set; }
        public string email { get; set; }
        public string name { get; set; }
        public string account_employee_id { get; set; }
        public string full_name { get; set; }
        public string phone_number { get; set; }
        public bool situation { get; set; }
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public string username { get; set; }
        public string provider { get; set; }
        public string uid { get; set; }
        public bool allow_password_change { get; set; }
        public string password { get; set; }
    }
}
