using System.Threading.Tasks;
using AyaNova.Models;

namespace AyaNova.Biz
{
    /// <summary>
    /// A biz object that runs background jobs (batch operations) of its type.
    /// </summary>
    internal interface IJobObject
    {
        Task HandleJobAsync(OpsJob job);
    }
}
