using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AyaNova.Models;

namespace AyaNova.Biz
{
    /// <summary>
    /// Base of every biz object: the database context, the current user and the validation errors
    /// collected while processing a request.
    /// </summary>
    internal abstract class BizObject
    {
        internal AyContext ct;
        internal long UserId;
        internal long UserTranslationId;
        internal AuthorizationRoles CurrentUserRoles;
        internal AyaType BizType;

        private readonly List<ValidationError> _errors = new List<ValidationError>();

        public List<ValidationError> Errors => _errors;

        public bool HasErrors => _errors.Count > 0;

        public void AddError(ApiErrorCode errorCode, string propertyName = null, string errorMessage = null)
        {
            _errors.Add(new ValidationError { Code = errorCode, Target = propertyName, Message = errorMessage });
        }

        public bool PropertyHasErrors(string propertyName)
        {
            return _errors.Any(z => z.Target == propertyName);
        }

        public void ClearErrors()
        {
            _errors.Clear();
        }

        /// <summary>
        /// One line per error: code, target and message.
        /// </summary>
        public string GetErrorsAsString()
        {
            var sb = new StringBuilder();
            foreach (ValidationError e in _errors)
                sb.AppendLine($"{e.Code} ({(int)e.Code}) {e.Target}: {e.Message}");
            return sb.ToString();
        }

        /// <summary>
        /// The text of a translation key in the current user's language.
        /// </summary>
        internal async Task<string> Translate(string key)
        {
            return await TranslationBiz.GetTranslationStaticAsync(key, UserTranslationId, ct);
        }

        /// <summary>
        /// Raises the notification events a change to an object may cause; objects that notify override it.
        /// </summary>
        public virtual Task HandlePotentialNotificationEvent(AyaEvent ayaEvent, ICoreBizObjectModel proposedObj, ICoreBizObjectModel currentObj = null)
        {
            return Task.CompletedTask;
        }
    }
}
