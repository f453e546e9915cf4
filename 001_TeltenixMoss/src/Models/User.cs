/*
 * Login data: name, password, an auto-login flag and a Logged flag backed by a plain field.
 */
namespace Teltenix.Moss.Models
{
    public class User
    {
        private bool _logged;

        public string UserName { get; set; }
        public string Password { get; set; }
        public bool AutoLogin { get; set; }
        public bool Logged
        {
            get { return _logged; }
            set { _logged = value; }
        }
    }
}
