/*
 * Reads a person's contact and locale details from tPerson, finds the system person, reads a name,
 * looks up a person by trimmed name or email, and checks SLA access for a section. Every method
 * runs on the caller's connection and transaction. GetSystem finds an id and then loads the full
 * record through GetPersonById.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data;

namespace Mimerex.Global
{
    public class Person
    {
        public int Id;
        public string Name;
        public string Email;
        public string Email2;
        public string Phone;
        public string Phone2;
        public string Mobile;
        public string Company;
        public string Department;
        public string Office;
        public string WorkPosition;
        public string Contact;
        public string Login;
        public bool Admin;
        public bool AppAdmin;
        public int LocaleId;
        public bool SystemPerson;
        public bool GuestPerson;

        public Person() { }

        public static Person GetPersonById(SqlConnection connection, SqlTransaction transaction, int PersonId, bool excludeRemoved = false)
        {
            Person person = new Person();

            // The locale falls back from the person's own value to the DefaultLanguageId property
            // and then to the locale in tDb, so a person without a locale still gets one when
            // either fallback has a value.
            string commandText = @"
SELECT
    iPersonId,
    sPerson,
    sPersonEmail,
    p.Email2,
    sPersonPhone,
    p.Phone2,
    sPersonMobile,
    a.sAccount,
    sPersonDepartment,
    sPersonOffice,
    sPersonWorkPosition,
    mPersonContact,
    iPersonLocaleId = COALESCE(iPersonLocaleId, (SELECT iPropertyValue FROM tProperty WHERE sProperty = 'DefaultLanguageId'), (SELECT iDbLocaleId FROM tDb)),
    bPersonSystem,
    bPersonGuest
FROM tPerson p 
    LEFT JOIN tAccount a ON a.iAccountId=p.liAccountId
WHERE iPersonId = @PersonId AND (dPersonRemoved IS NULL OR @ExcludeRemoved = 0)
                ";
            using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
            {
                command.Parameters.AddWithValue("@PersonId", PersonId);
                command.Parameters.AddWithValue("@ExcludeRemoved", excludeRemoved);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                        throw new ArgumentException("Person with Id " + PersonId + " not found.");

                    person.Id = Convert.ToInt32(reader["iPersonId"]);
                    // Convert.ToString turns DBNull into an empty string, so absent text columns
                    // come back as "" rather than null. Company is also "" when the person has no
                    // account, because the LEFT JOIN then yields NULL.
                    person.Name = Convert.ToString(reader["sPerson"]);
                    person.Email = Convert.ToString(reader["sPersonEmail"]);
                    person.Email2 = Convert.ToString(reader["Email2"]);
                    person.Phone = Convert.ToString(reader["sPersonPhone"]);
                    person.Phone2 = Convert.ToString(reader["Phone2"]);
                    person.Mobile = Convert.ToString(reader["sPersonMobile"]);
                    person.Company = Convert.ToString(reader["sAccount"]);
                    person.Department = Convert.ToString(reader["sPersonDepartment"]);
                    person.Office = Convert.ToString(reader["sPersonOffice"]);
                    person.WorkPosition = Convert.ToString(reader["sPersonWorkPosition"]);
                    person.Contact = Convert.ToString(reader["mPersonContact"]);
                    person.LocaleId = Convert.ToInt32(reader["iPersonLocaleId"]);
                    person.SystemPerson = (bool)reader["bPersonSystem"];
                    person.GuestPerson = (bool)reader["bPersonGuest"];
                }
            }
            return person;
        }

        /// <summary>
        /// Returns system peson
        /// </summary>
        public static Person GetSystem(SqlConnection connection, SqlTransaction transaction)
        {
            // TOP 1 has no ORDER BY, so when several system persons exist any one of them may be
            // returned.
            string commandText = @"
                SELECT TOP 1 iPersonId
                FROM tPerson
                WHERE bPersonSystem = 1";
            using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
            {
                var personId = command.ExecuteScalar();
                // ExecuteScalar gives null when there is no row, and null becomes 0 here, so the
                // same test throws for a missing row and for a non-positive id. GetPersonById is
                // called with excludeRemoved left false, so a removed system person still loads.
                if ((int)(personId ?? 0) > 0)
                    return Person.GetPersonById(connection, transaction, (int)personId);
                else
                    throw new Exception("System person not found.");
            }
        }

        /// <summary>
        /// Return name of person whith given personId
        /// </summary>
        /// <param name="connection">conection</param>
        /// <param name="transaction">transaction</param> 
        /// <param name="personId">personId</param> 
        public static string GetName(SqlConnection connection, SqlTransaction transaction, int personId)
        {
            string commandText = @"SELECT sPerson FROM tPerson WHERE iPersonId = @iPersonId";
            using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
                // Returns an empty string when no person has that id or the name is NULL, because
                // Convert.ToString maps both null and DBNull to empty.
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Finds the first matching person by name and/or email<br/>
        /// Method will not check soft and hard removed persons
        /// </summary>
        /// <param name="name">Person name to look for. Method ignores the value if the parameter is empty or null</param>
        /// <param name="email">Person email to look for. Method ignores the value if the parameter is empty or null</param>
        /// <returns>Id of the first person that matches the name or email specified</returns>
        public static int FindPersonId(SqlConnection con, SqlTransaction trans, string name, string email)
        {
            // Names and emails are trimmed, and blank ones are treated as absent. For example, a
            // name of "   " becomes null, so at least one non-blank value is required.
            if (name != null)
            {
                name = name.Trim();
                if (name.Length == 0)
                    name = null;
            }
            if (email != null)
            {
                email = email.Trim();
                if (email.Length == 0)
                    email = null;
            }
            if (name == null && email == null)
                throw new ArgumentException("One of parameters name and email must have value.");

            // A null parameter makes ISNULL compare a column with itself, which holds for any
            // non-null value, and the IS NULL branch covers null columns, so an absent filter
            // matches every row. The email may match either sPersonEmail or Email2. When both name
            // and email are given, a row must match both. The collation makes every match ignore
            // case and accents.
            string query = @"
SELECT TOP 1 iPersonId
FROM tPerson
WHERE dPersonRemoved IS NULL AND bHidden = 0
    AND ((sPersonEmail = ISNULL(@PersonMail, sPersonEmail) COLLATE Latin1_General_CI_AI) OR (sPersonEmail IS NULL AND @PersonMail IS NULL)
		OR (Email2 = ISNULL(@PersonMail, Email2) COLLATE Latin1_General_CI_AI) OR (Email2 IS NULL AND @PersonMail IS NULL))
    AND ((sPerson = ISNULL(@PersonName, sPerson) COLLATE Latin1_General_CI_AI) OR (sPerson IS NULL AND @PersonName IS NULL))";


            using (SqlCommand cmd = new SqlCommand(query, con, trans))
            {
                // Absent values are sent as DBNull so that the IS NULL tests in the query see SQL
                // NULL.
                SqlParameter param = cmd.Parameters.Add("@PersonName", SqlDbType.NVarChar);
                if (name == null)
                    param.Value = DBNull.Value;
                else
                    param.Value = name;

                param = cmd.Parameters.Add("@PersonMail", SqlDbType.NVarChar);
                if (email == null)
                    param.Value = DBNull.Value;
                else
                    param.Value = email;

                // Returns 0 when no visible, non-removed person matches.
                return (int)(cmd.ExecuteScalar() ?? 0);
            }
        }

        /// <param name="personId">Person for which to check</param>
        /// <param name="sectionId">Section to check</param>
        /// <param name="con">SQL connection</param>
        /// <param name="trans">SQL transaction</param>
        public static bool HasSlaInSection(int personId, int sectionId, SqlConnection con, SqlTransaction trans)
        {
            // Returns true as soon as one row of vSlaAccess links the person to the section, and
            // false when there is none, because ExecuteScalar then gives null.
            const string query = @"
                    SELECT TOP 1 1 
                    FROM vSlaAccess
                    WHERE liSlaAccessPersonId = @Person AND liSlaAccessHdSectionId = @Section";
            using (SqlCommand cmd = new SqlCommand(query, con, trans))
            {
                cmd.Parameters.Add("@Person", SqlDbType.Int).Value = personId;
                cmd.Parameters.Add("@Section", SqlDbType.Int).Value = sectionId;
                return cmd.ExecuteScalar() != null;
            }
        }
    }
}
