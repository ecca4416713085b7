using FASTER.Application.Common;

namespace FASTER.Application.TableLookup
{
    /// <summary>
    /// A person
    /// </summary>
    public class PersonInfo
    {
        public int PersonID { get; private set; }
        public string Email { get; private set; }

        /// <summary>
        /// Gets a person; an unknown id fails
        /// </summary>
        public static PersonInfo GetInfo(int personID)
        {
            return Database.Single("select person_id, email from person where person_id = @p0", "Person not found. PersonID: " + personID,
                record => new PersonInfo { PersonID = (int)record["person_id"], Email = record["email"] as string }, personID);
        }
    }
}
