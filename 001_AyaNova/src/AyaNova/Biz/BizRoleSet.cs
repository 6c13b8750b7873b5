/*
 * Groups three AuthorizationRoles values, one each for changing, reading full records and
 * selecting.
 */
namespace AyaNova.Biz
{
    public class BizRoleSet
    {
        public AuthorizationRoles Change { get; set; }
        public AuthorizationRoles ReadFullRecord { get; set; }
        public AuthorizationRoles Select { get; set; }
    }
}
