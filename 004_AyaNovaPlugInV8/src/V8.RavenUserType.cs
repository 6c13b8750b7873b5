/*
 * Declares numbered user categories, shared within the V8 partial class.
 */
namespace AyaNova.PlugIn.V8
{

    internal partial class V8 : IAyaNovaPlugin
    {
        /// <summary>
        /// Values start at 1, so zero matches no named member.
        /// </summary>
        private enum RavenUserType : int { Service = 1, NotService = 2, Customer = 3, HeadOffice = 4, ServiceContractor = 5 }
    }
}
