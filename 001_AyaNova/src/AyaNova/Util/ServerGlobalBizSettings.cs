using System.Linq;
using Microsoft.EntityFrameworkCore;
using AyaNova.Models;

namespace AyaNova.Util
{
    /// <summary>
    /// Cached copy of the single global business settings row (id 1).
    /// </summary>
    internal static class ServerGlobalBizSettings
    {
        internal static GlobalBizSettings Cache { get; private set; }

        /// <summary>
        /// Caches the given settings; with none given, reads row 1 from the database, creating it
        /// with its defaults on a new database.
        /// </summary>
        internal static void Initialize(GlobalBizSettings global, AyContext ct = null)
        {
            if (global == null)
            {
                global = ct.GlobalBizSettings.AsNoTracking().SingleOrDefault(z => z.Id == 1);
                if (global == null)
                {
                    global = new GlobalBizSettings { Id = 1 };
                    ct.GlobalBizSettings.Add(global);
                    ct.SaveChanges();
                    ct.Entry(global).State = EntityState.Detached;
                }
            }
            Cache = global;
        }
    }
}
