/*
 * Defines login credentials and the user record that comes back with a status flag and error
 * message. It also defines Privilage, which carries the user's group, branch and office ids.
 */
namespace DebtCollectionApp.Models
{
    public class LoginModel
    {
        public string Email { get; set; }
        public string Password { get; set; }        
    }
    public class UserData
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public bool Status { get; set; }
        public string ErorrMessage { get; set; }
        public Privilage Privilage { get; set; }
    }
    public class Privilage
    {
        public int GroupId { get; set; }
        public int BranchId { get; set; }
        public int OfficeId { get; set; }        
    }
}
