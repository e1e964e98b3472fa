using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrileRen.Models;
using SQLite;

namespace BrileRen.Database
{
    /// <summary>
    /// The device's own storage: the signed-in user, its auth header and the protocols of the
    /// reports sent from here, in a SQLite file in the app's data folder.
    /// </summary>
    public class ConfigDataAccess
    {
        private static SQLiteConnection Open()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            var database = new SQLiteConnection(Path.Combine(folder, "BrileRen.db3"));
            database.CreateTable<Config>();
            database.CreateTable<Hash_Ids>();
            database.CreateTable<UsuarioLogado>();
            database.CreateTable<Header>();
            return database;
        }

        /// <summary>
        /// The stored user, or an empty one when nobody is signed in.
        /// </summary>
        public UsuarioLogado GetUsuario()
        {
            using (var database = Open())
                return database.Table<UsuarioLogado>().FirstOrDefault() ?? new UsuarioLogado();
        }

        public void AlterarUsuario(UsuarioLogado usuario)
        {
            using (var database = Open())
            {
                database.DeleteAll<UsuarioLogado>();
                database.Insert(usuario);
            }
        }

        public void GravarHeader(Header header)
        {
            using (var database = Open())
            {
                database.DeleteAll<Header>();
                database.Insert(header);
            }
        }

        public Header LerHeader()
        {
            using (var database = Open())
                return database.Table<Header>().FirstOrDefault() ?? new Header();
        }

        public List<string> GetHashIds()
        {
            using (var database = Open())
                return database.Table<Hash_Ids>().Select(h => h.key).ToList();
        }

        public void GravarHash_Id(string hash_id)
        {
            using (var database = Open())
                database.Insert(new Hash_Ids { key = hash_id });
        }
    }
}
