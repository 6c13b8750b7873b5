using System.Threading.Tasks;
using AyaNova.Models;

namespace AyaNova.Biz
{
    /// <summary>
    /// A biz object that raises notification events when its records change.
    /// </summary>
    internal interface INotifiableObject
    {
        Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null);
    }
}
