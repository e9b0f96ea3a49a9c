/*
 * Holds a user's username, names, email and phone as strings, each null until set, named like the
 * matching entries of XmlDefinition.
 */
namespace Fenrotor.Dnn.SolmeTec.Data
{
    public class UserData
    {
        public string Username
        {
            get;
            set;
        }

        public string FirstName
        {
            get;
            set;
        }

        public string LastName
        {
            get;
            set;
        }

        public string Email
        {
            get;
            set;
        }

        public string Phone
        {
            get;
            set;
        }
    }
}
