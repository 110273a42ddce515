/*
 * Plain carrier of three integer ids, Id, RoleId and UserId, with no behavior of its own.
 */
namespace Mimerex.WebApp.Models
{
    public class AddMembersModel
    {
        public int Id { get; set; }
        public int RoleId { get; set; }
        public int UserId { get; set; }
    }
}
