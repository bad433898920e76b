using System.Data.Entity;
using ETL;

namespace ImportWindow
{
    /// <summary>
    /// interfejs ładujące klasy odpowiedzialne za ładowanie danych do TileInfo zawartych w UC_TileSet
    /// </summary>
    public interface ILoadClass
    {
        /// <summary>
        /// Picks the loader for ConfigName and loads importData into db.
        /// </summary>
        void SwitchAndLoad(string ConfigName, DbContext db, ImportData importData);
    }
}
