/*
 * Answers yes-or-no permission questions against a helpdesk database. It checks whether a person
 * holds a solver, operator or manager role on a section or on a ticket's section, whether they
 * entered a ticket or stand above its applicant in the management chain, whether they are its
 * current solver or an approver, and whether sections, tickets, acts, articles and documents may
 * be read or edited. Each check runs a parameterized query on the caller's connection and
 * transaction and returns true exactly when a row comes back. isOneOfTicket joins per-role queries
 * into one UNION statement, and the can* methods only choose its role flags. canReadDocument
 * routes to canReadAct or canReadArticle, and those call the ticket checks in turn.
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace Mimerex.Hd
{
    /// <summary>
    /// The class keeps no state between calls. Every method needs an open connection from the
    /// caller and attaches the given transaction to its command, so each check sees the data as
    /// that transaction sees it.
    /// </summary>
    public static class Rights
    {
        /// <summary>
        /// Vraci true, pokud osoba muze administrovat sekci
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="personId"></param>
        /// <param name="hdSectionId"></param>
        /// <returns></returns>
        public static bool isSolverSection(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdSectionId)
        {
            // A row comes back only when vHdSectionSolver lists the person for this section and
            // the section has no removal date. A removed section therefore grants no solver right,
            // even if the view still lists the person.
            string cmdText =
            @"SELECT 1
				FROM vHdSectionSolver INNER JOIN tHdSection ON tHdSection.iHdSectionId = vHdSectionSolver.liHdSectionSolverHdSectionId
				WHERE
					liHdSectionSolverPersonId = @iPersonId
					AND liHdSectionSolverHdSectionId = @iHdSectionId
					AND tHdSection.dHdSectionRemoved IS NULL
			";

            // The using block disposes only the command. The connection and the transaction stay
            // open and remain the caller's to manage.
            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
				command.Parameters.Add("@iHdSectionId", SqlDbType.Int).Value = hdSectionId;

                // ExecuteScalar returns null when the query yields no rows. Any returned value,
                // here the constant 1, means the right holds.
                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//isSolverSection()



        /// <summary>
        /// Vraci true, pokud osoba muze administrovat pozadavek
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="personId"></param>
        /// <param name="hdTicketId"></param>
        /// <returns></returns>
        public static bool isSolverTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
            // The ticket reaches the solver view through its section, so the person needs the
            // solver role on whichever section the ticket belongs to now. Only the ticket's
            // removal date is tested here, not the section's.
            string cmdText =
            @"SELECT 1
				FROM vHdSectionSolver
				INNER JOIN tHdTicket ON tHdTicket.liHdTicketHdSectionId = vHdSectionSolver.liHdSectionSolverHdSectionId
				WHERE
					vHdSectionSolver.liHdSectionSolverPersonId = @iPersonId
					AND tHdTicket.iHdTicketId = @iHdTicketId
					AND tHdTicket.dHdTicketRemoved IS NULL
					";

            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
				command.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = hdTicketId;

                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//isSolverTicket()


        /// <summary>
        /// Vraci true, pokud osoba muze operovat sekci
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="personId"></param>
        /// <param name="hdSectionId"></param>
        /// <returns></returns>
        public static bool isOperatorSection(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdSectionId)
        {
            // Same shape as isSolverSection, but against vHdSectionOperator. A section with a
            // removal date yields false.
            string cmdText =
            @"SELECT 1
				FROM vHdSectionOperator INNER JOIN tHdSection ON tHdSection.iHdSectionId = vHdSectionOperator.liHdSectionOperatorHdSectionId
				WHERE
					liHdSectionOperatorPersonId = @iPersonId
					AND liHdSectionOperatorHdSectionId = @iHdSectionId
					AND tHdSection.dHdSectionRemoved IS NULL
			";

            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
				command.Parameters.Add("@iHdSectionId", SqlDbType.Int).Value = hdSectionId;

                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//isOperatorSection()



        /// <summary>
        /// Vraci true, pokud osoba muze operovat pozadavek
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="personId"></param>
        /// <param name="hdTicketId"></param>
        /// <returns></returns>
        public static bool isOperatorTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
            // The operator role is reached through the ticket's section. A ticket with a removal
            // date yields false, whatever the role.
            string cmdText =
            @"SELECT 1
				FROM vHdSectionOperator
				INNER JOIN tHdTicket ON tHdTicket.liHdTicketHdSectionId = vHdSectionOperator.liHdSectionOperatorHdSectionId
				WHERE
					vHdSectionOperator.liHdSectionOperatorPersonId = @iPersonId
					AND tHdTicket.iHdTicketId = @iHdTicketId
					AND tHdTicket.dHdTicketRemoved IS NULL
					";

            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
				command.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = hdTicketId;

                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//isOperatorTicket()



        /// <summary>
        /// Vraci true, pokud osoba muze manazovat sekci
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="personId"></param>
        /// <param name="hdSectionId"></param>
        /// <returns></returns>
        public static bool isManagerSection(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdSectionId)
        {
            // Same shape as the solver and operator section checks, reading vHdSectionManager. A
            // removed section grants nothing.
            string cmdText =
            @"SELECT 1
				FROM vHdSectionManager INNER JOIN tHdSection ON tHdSection.iHdSectionId = vHdSectionManager.liHdSectionManagerHdSectionId
				WHERE
					liHdSectionManagerPersonId = @iPersonId
					AND liHdSectionManagerHdSectionId = @iHdSectionId
					AND tHdSection.dHdSectionRemoved IS NULL
			";

            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
				command.Parameters.Add("@iHdSectionId", SqlDbType.Int).Value = hdSectionId;

                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//isManagerSection()


        /// <summary>
        /// Vraci true, pokud osoba muze manazovat pozadavek
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="personId"></param>
        /// <param name="hdTicketId"></param>
        /// <returns></returns>
        public static bool isManagerTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
            // The manager role is reached through the ticket's section. Only the ticket's removal
            // date is checked.
            string cmdText =
            @"SELECT 1
				FROM vHdSectionManager
				INNER JOIN tHdTicket ON tHdTicket.liHdTicketHdSectionId = vHdSectionManager.liHdSectionManagerHdSectionId
				WHERE
					vHdSectionManager.liHdSectionManagerPersonId = @iPersonId
					AND tHdTicket.iHdTicketId = @iHdTicketId
					AND tHdTicket.dHdTicketRemoved IS NULL
					";

            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
				command.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = hdTicketId;

                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//isManagerTicket()




	    /// <summary>
        /// zda je osoba zadatelem pozadavku nebo jeho nadrizenym
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="personId"></param>
        /// <param name="hdTicketId"></param>
        /// <returns></returns>
        public static bool isApplicantTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
            // The recursive CTE lists each pair where SeniorId is the person themself or anyone
            // above them through liPersonManagerPersonId. Example: if person 7's manager is 5 and
            // person 9's manager is 7, the anchor yields (5,5,1), and recursion adds (5,7,2) and
            // then (5,9,3). A ticket entered by 9 then matches personId 5, 7 or 9. Level stops at
            // 80 and MAXRECURSION 80 caps the depth, so a cycle in manager links ends instead of
            // recursing without bound.
            string cmdText =
            @"WITH Managers(SeniorId, JuniorId, [Level]) -- Stromy nadrizeni - podrizeni
                AS
                (
                    SELECT iPersonId, iPersonId, 1
                    FROM tPerson

                    UNION ALL

                    SELECT SeniorId, iPersonId, [Level] + 1
                    FROM Managers
                    JOIN tPerson ON JuniorId = liPersonManagerPersonId
                    WHERE [Level] < 80 --Maximalni hloubka 80 urovni, zabezpeceni proti zacykleni pri smycce v opravneni
                )
                SELECT TOP 1 1
                FROM tHdTicket T
                LEFT JOIN Managers M ON M.JuniorId = T.liHdTicketUserPersonId
                WHERE T.iHdTicketId = @TicketId
                    AND M.SeniorId = @PersonId
                    AND T.dHdTicketRemoved IS NULL
                OPTION (MAXRECURSION 80)
			";

            // The parameter names here are @PersonId and @TicketId, matching this query text
            // rather than the @i-prefixed names used by the other checks.
            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@PersonId", SqlDbType.Int).Value = personId;
                command.Parameters.Add("@TicketId", SqlDbType.Int).Value = hdTicketId;
                    
                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//isApplicantTicket()



        /// <summary>
        /// zda je zadany clovek aktualnim resitelem
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="personId"></param>
        /// <param name="hdTicketId"></param>
        /// <returns></returns>
        public static bool isCurrentTicketSolver(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
            // This reads the ticket's own solver column instead of any section role, so only the
            // person currently assigned to the ticket passes.
            string cmdText =
            @"SELECT 1
				FROM tHdTicket
				WHERE
					iHdTicketId = @iHdTicketId
					AND liHdTicketSolverPersonId = @iPersonId
					AND dHdTicketRemoved IS NULL
			";

            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
                command.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = hdTicketId;

                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//isCurrentTicketSolver()

		
		/// <summary>
        /// Vraci true, pokud je osoba schvalovatelem pozadavku
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="personId"></param>
        /// <param name="hdTicketId"></param>
        /// <returns></returns>
        public static bool isApproverTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
            // Approval rights come from vApprovalAuthority rows keyed by ticket id. The join to
            // tHdTicket serves only to reject tickets that have a removal date.
            string cmdText =
            @"SELECT 1
				FROM vApprovalAuthority INNER JOIN tHdTicket ON vApprovalAuthority.liApprovalAuthorityHdTicketId = tHdTicket.iHdTicketId
				WHERE
					liApprovalAuthorityPersonId = @iPersonId
					AND liApprovalAuthorityHdTicketId = @iHdTicketId
					AND tHdTicket.dHdTicketRemoved IS NULL
					";
            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
				command.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = hdTicketId;

                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//isApproverTicket()


		/// <summary>
        /// Vraci true, pokud pozadavky sekce muze cist kazdy
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="hdSectionId"></param>
        /// <returns></returns>
        public static bool canEveryoneReadSection(SqlConnection connection, SqlTransaction transaction,
            int hdSectionId)
        {
            // No person is involved, so the answer is the same for everyone. It is true when the
            // section's bHdSectionHdTicketUserRead flag is 1 and the section is not removed.
            string cmdText =
            @"SELECT 1
				FROM tHdSection
				WHERE iHdSectionId = @iHdSectionId
					AND bHdSectionHdTicketUserRead = 1
					AND dHdSectionRemoved IS NULL
					";


            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iHdSectionId", SqlDbType.Int).Value = hdSectionId;

                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//canEveryoneReadSection()


        /// <summary>
        /// Vraci true, pokud pozadavek muze cist kazdy
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="hdTicketId"></param>
        /// <returns></returns>
        public static bool canEveryoneReadTicket(SqlConnection connection, SqlTransaction transaction,
            int hdTicketId)
        {
            // The flag is taken from the ticket's section, and the removal filter applies to the
            // ticket itself. A ticket id with no row in tHdTicket returns false.
            string cmdText =
            @"SELECT 1
				FROM tHdTicket
				INNER JOIN tHdSection ON tHdTicket.liHdTicketHdSectionId = tHdSection.iHdSectionId
				WHERE tHdTicket.iHdTicketId = @iHdTicketId
					AND tHdSection.bHdSectionHdTicketUserRead = 1
					AND dHdTicketRemoved IS NULL
					";


            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = hdTicketId;

                object result = command.ExecuteScalar();
                return (result == null ? false : true);
            }
        }//canEveryoneReadTicket()




		/// <summary>
		/// Builds one statement as a UNION of the section-role queries picked by the flags. A
		/// single round trip then tells whether the person holds at least one of those roles on a
		/// non-removed section. All three fragments use the same two parameter names, so one
		/// parameter pair serves every combination.
		/// </summary>
		public static bool isOneOfSection(SqlConnection connection, SqlTransaction transaction,
            int personId, int HdSectionId, bool Solver, bool Operator, bool Manager)
        {
			
			string cmdSolver =
            @"SELECT 1
				FROM vHdSectionSolver
				INNER JOIN tHdSection ON tHdSection.iHdSectionId = vHdSectionSolver.liHdSectionSolverHdSectionId
				WHERE
					liHdSectionSolverPersonId = @iPersonId
					AND liHdSectionSolverHdSectionId = @iHdSectionId
					AND tHdSection.dHdSectionRemoved IS NULL";
			string cmdOperator =
            @"SELECT 1
				FROM vHdSectionOperator
				INNER JOIN tHdSection ON tHdSection.iHdSectionId = vHdSectionOperator.liHdSectionOperatorHdSectionId
				WHERE
					liHdSectionOperatorPersonId = @iPersonId
					AND liHdSectionOperatorHdSectionId = @iHdSectionId
					AND tHdSection.dHdSectionRemoved IS NULL";
			string cmdManager =
            @"SELECT 1
				FROM vHdSectionManager
				INNER JOIN tHdSection ON tHdSection.iHdSectionId = vHdSectionManager.liHdSectionManagerHdSectionId
				WHERE
					liHdSectionManagerPersonId = @iPersonId
					AND liHdSectionManagerHdSectionId = @iHdSectionId
					AND tHdSection.dHdSectionRemoved IS NULL";

			// noRole becomes true once a fragment has been appended, and from then on every
			// further fragment is preceded by UNION. Example: Solver=false, Operator=true,
			// Manager=true builds cmdOperator + " UNION " + cmdManager.
			bool noRole = false;
			string cmd = "";

			if (Solver)
			{
				if (noRole) cmd += " UNION ";
				cmd += cmdSolver;
				noRole = true;
			}
			if (Operator)
			{
				if (noRole) cmd += " UNION ";
				cmd += cmdOperator;
				noRole = true;
			}
			if (Manager)
			{
				if (noRole) cmd += " UNION ";
				cmd += cmdManager;
				noRole = true;
			}

			using (SqlCommand command = new SqlCommand(cmd, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
				command.Parameters.Add("@iHdSectionId", SqlDbType.Int).Value = HdSectionId;

                object result = command.ExecuteScalar();
				return (result == null ? false : true);
            }
        }//isOneOfSection()



        /// <summary>
        /// Vraci true pokud je aspon jednou role splnena
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="personId"></param>
        /// <param name="hdTicketId"></param>
        /// <param name="Solver"></param>
        /// <param name="Operator"></param>
        /// <param name="Manager"></param>
        /// <param name="Applicant"></param>
        /// <param name="CurrentTicketSolver"></param>
        /// <param name="Approver"></param>
        /// <returns></returns>
		public static bool isOneOfTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId, bool Solver, bool Operator, bool Manager, bool Applicant, bool CurrentTicketSolver, bool Approver)
        {
			// The six fragments repeat the single-role ticket queries above. Because they share
			// @iPersonId and @iHdTicketId, the combined statement binds just two parameters,
			// whichever flags are set.
			string cmdSolver =
            @"SELECT 1
				FROM vHdSectionSolver
				INNER JOIN tHdTicket ON tHdTicket.liHdTicketHdSectionId = vHdSectionSolver.liHdSectionSolverHdSectionId
				WHERE
					vHdSectionSolver.liHdSectionSolverPersonId = @iPersonId
					AND tHdTicket.iHdTicketId = @iHdTicketId
					AND tHdTicket.dHdTicketRemoved IS NULL";
			string cmdOperator =
            @"SELECT 1
				FROM vHdSectionOperator
				INNER JOIN tHdTicket ON tHdTicket.liHdTicketHdSectionId = vHdSectionOperator.liHdSectionOperatorHdSectionId
				WHERE
					vHdSectionOperator.liHdSectionOperatorPersonId = @iPersonId
					AND tHdTicket.iHdTicketId = @iHdTicketId
					AND tHdTicket.dHdTicketRemoved IS NULL";
			string cmdManager =
            @"SELECT 1
				FROM vHdSectionManager
				INNER JOIN tHdTicket ON tHdTicket.liHdTicketHdSectionId = vHdSectionManager.liHdSectionManagerHdSectionId
				WHERE
					vHdSectionManager.liHdSectionManagerPersonId = @iPersonId
					AND tHdTicket.iHdTicketId = @iHdTicketId
					AND tHdTicket.dHdTicketRemoved IS NULL";
			// cmdApplicant reads the Managers CTE, so it can run only when applicantHelper, which
			// defines that CTE, opens the statement.
			string cmdApplicant =
            @"SELECT 1
                FROM tHdTicket T
                LEFT JOIN Managers M ON M.JuniorId = T.liHdTicketUserPersonId
                WHERE T.iHdTicketId = @iHdTicketId
                    AND M.SeniorId = @iPersonId
                    AND T.dHdTicketRemoved IS NULL";
            // The helper stops right after the CTE definition, so the whole UNION that follows
            // becomes the statement that consumes it. No OPTION clause is appended in this method,
            // so the Level < 80 filter is what bounds the recursion, within the server's default
            // recursion limit.
            string applicantHelper = 
            @"WITH Managers(SeniorId, JuniorId, [Level]) -- Stromy nadrizeni - podrizeni
                AS
                (
                    SELECT iPersonId, iPersonId, 1
                    FROM tPerson

                    UNION ALL

                    SELECT SeniorId, iPersonId, [Level] + 1
                    FROM Managers
                    JOIN tPerson ON JuniorId = liPersonManagerPersonId
                    WHERE [Level] < 80 --Maximalni hloubka 80 urovni, zabezpeceni proti zacykleni pri smycce v opravneni
                ) ";
            string cmdCurrentTicketSolver = 
            @"SELECT 1
				FROM tHdTicket
				WHERE
					iHdTicketId = @iHdTicketId
					AND liHdTicketSolverPersonId = @iPersonId
					AND dHdTicketRemoved IS NULL";
			string cmdApprover = 			
            @"SELECT 1
				FROM vApprovalAuthority INNER JOIN tHdTicket ON vApprovalAuthority.liApprovalAuthorityHdTicketId = tHdTicket.iHdTicketId
				WHERE
					liApprovalAuthorityPersonId = @iPersonId
					AND liApprovalAuthorityHdTicketId = @iHdTicketId
					AND tHdTicket.dHdTicketRemoved IS NULL";

			// noRole works as in isOneOfSection: false until the first fragment is added, after
			// which each later fragment gets a UNION prefix. Flag order fixes the order of
			// fragments in the text but not the outcome, since any single row yields true.
			bool noRole = false;
			string cmd = "";

            if (Solver)
            {
                if (noRole) cmd += " UNION ";
                cmd += cmdSolver;
                noRole = true;
            }
            if (Operator)
            {
                if (noRole) cmd += " UNION ";
                cmd += cmdOperator;
                noRole = true;
            }
            if (Manager)
            {
                if (noRole) cmd += " UNION ";
                cmd += cmdManager;
                noRole = true;
            }
            if (Applicant)
            {
                // A WITH clause must open the statement, so the CTE is prepended in front of any
                // fragments built so far instead of appended. Example: Solver and Applicant set
                // gives applicantHelper + cmdSolver + " UNION " + cmdApplicant, one statement in
                // which the CTE serves the whole UNION.
                cmd = applicantHelper + cmd;
                if (noRole) cmd += " UNION ";
                cmd += cmdApplicant;
                noRole = true;
            }
			if (CurrentTicketSolver)
			{
				if (noRole) cmd += " UNION ";
				cmd += cmdCurrentTicketSolver;
				noRole = true;
			}
			if (Approver)
			{
				if (noRole) cmd += " UNION ";
				cmd += cmdApprover;
				noRole = true;
			}

			using (SqlCommand command = new SqlCommand(cmd, connection, transaction))
            {
                command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;
				command.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = hdTicketId;

                // The UNION collapses duplicate 1 rows, and ExecuteScalar reads only the first
                // row, so holding several roles changes nothing.
                object result = command.ExecuteScalar();
				return (result == null ? false : true);
            }
        }



        /// <summary>
        /// Zjisti zda existuje uveden ticket
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="hdTicketId"></param>
        /// <returns></returns>
		public static bool existsTicket(SqlConnection connection, SqlTransaction transaction,
			int hdTicketId)
        {
			// A ticket counts as existing only while its removal date is NULL. An id with no row
			// returns false as well.
			string cmdText =
            @"SELECT 1
				FROM tHdTicket
				WHERE iHdTicketId = @iHdTicketId
					AND dHdTicketRemoved IS NULL
					";

			using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.Add("@iHdTicketId", SqlDbType.Int).Value = hdTicketId;

                object result = command.ExecuteScalar();
				return (result == null ? false : true);
            }
        }//existsTicket()


		
		/// <summary>
		/// ctecka 
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdTicketId"></param>
		/// <returns></returns>
		public static bool canReadTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
			// Any of the six ticket roles grants reading, including the applicant and everyone
			// above them, and so does the section's read-for-everyone flag. The || skips the
			// second query once the first has already returned true.
			return isOneOfTicket(connection, transaction, 
				personId, hdTicketId, true, true, true, true, true, true) || canEveryoneReadTicket(connection, transaction, hdTicketId);
        }



		/// <summary>
		/// ticket muze menit resitel nebo operator nebo manazer
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdTicketId"></param>
		/// <returns></returns>
		public static bool canModifyTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
			// Flags follow isOneOfTicket's order: Solver, Operator, Manager, Applicant,
			// CurrentTicketSolver, Approver. Here a section solver, operator, manager or the
			// current solver may modify the ticket, while the applicant chain and approvers may
			// not.
			return isOneOfTicket(connection, transaction, 
				personId, hdTicketId, true, true, true, false, true, false);
        }



		/// <summary>
		/// udalost muze pridavat resitel, operator, manazer nebo schvalovatel
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdTicketId"></param>
		/// <returns></returns>
		public static bool canCreateEventTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
			// Same roles as canModifyTicket, plus approvers of the ticket.
			return isOneOfTicket(connection, transaction, 
				personId, hdTicketId, true, true, true, false, true, true);
        }



		/// <summary>
		/// odeslat na schvaleni muze resitel nebo operator nebo manazer
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdTicketId"></param>
		/// <returns></returns>
		public static bool canAskApprovalTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
			// Uses exactly the flag set of canModifyTicket.
			return isOneOfTicket(connection, transaction, 
				personId, hdTicketId, true, true, true, false, true, false);
        }



		/// <summary>
		/// predat resiteli muze resitel nebo operator nebo manazer
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdTicketId"></param>
		/// <returns></returns>
		public static bool canPassToSolverTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
			// Uses exactly the flag set of canModifyTicket.
			return isOneOfTicket(connection, transaction, 
				personId, hdTicketId, true, true, true, false, true, false);
        }



		/// <summary>
		/// schvalit zadost muze schvalovatel
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdTicketId"></param>
		/// <returns></returns>
		public static bool canApproveTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
			// Only a person listed in vApprovalAuthority for this ticket passes. No section role
			// stands in for that.
			return isApproverTicket(connection, transaction, 
				personId, hdTicketId);
        }



		/// <summary>
		/// vyresit zadost muze operator, manazer, autor, aktualni resitel nebo schvalovatel
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdTicketId"></param>
		/// <returns></returns>
		public static bool canResolveTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
			// Every role except the section solver counts: operator, manager, the applicant chain,
			// current solver and approver. A section solver who is not the ticket's current solver
			// gets false.
			return isOneOfTicket(connection, transaction, 
				personId, hdTicketId, false, true, true, true, true, true);
        }



		/// <summary>
		/// zrusit zadost muze autor nebo Schvalovatel
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdTicketId"></param>
		/// <returns></returns>
		public static bool canCancelTicket(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdTicketId)
        {
			// Only the applicant, someone above the applicant in the management chain, or an
			// approver may cancel.
			return isOneOfTicket(connection, transaction, 
				personId, hdTicketId, false, false, false, true, false, true);
        }

		
		public static bool canSendMessageToApplicantTicket(SqlConnection connection, SqlTransaction transaction,
			int personId, int hdTicketId)
		{
			// Same role set as canCreateEventTicket: the three section roles, the current solver
			// and approvers. The applicant chain is left out.
			return isOneOfTicket(connection, transaction, 
				personId, hdTicketId, true, true, true, false, true, true);
		}

		
		public static bool canSendMessageToHelpdeskTicket(SqlConnection connection, SqlTransaction transaction,
			int personId, int hdTicketId)
		{
			// The three section roles, the applicant chain and approvers pass. A current solver
			// who holds none of these gets false.
			return isOneOfTicket(connection, transaction, 
				personId, hdTicketId, true, true, true, true, false, true);
		}

		

        public static bool showApplicantAct(SqlConnection connection, SqlTransaction transaction,
			int hdActId)
		{
			// The test is whether the tActHd row for this act has bActHdUserRead set to 1. Neither
			// a person nor a removal date is checked; canReadAct pairs it with the applicant
			// check.
			string cmdText =
			@"SELECT 1
				FROM tActHd
				WHERE liActHdActId = @liActHdActId
					AND bActHdUserRead = 1
					";

			using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
			{
				command.Parameters.Add("@liActHdActId", SqlDbType.Int).Value = hdActId;

				object result = command.ExecuteScalar();
				return (result == null ? false : true);
			}

		}//showApplicantAct(...)



		/// <summary>
		/// muze cist zapis ticketu ?
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdActId"></param>
		/// <returns></returns>
		public static bool canReadAct(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdActId)
        {
			// -1 marks an act that is tied to no ticket. The CASE maps a NULL ticket id to -1, so
			// the returned value always parses as an int.
			int ticketId = -1;
			using (SqlCommand command = new SqlCommand("SELECT liActHdTicketId = CASE WHEN liActHdTicketId IS NOT NULL THEN liActHdTicketId ELSE -1 END\r\n				FROM tAct\r\n				WHERE iActId = @iActId\r\n					AND dActRemoved IS NULL\r\n					", connection, transaction))
			{
				command.Parameters.Add("@iActId", SqlDbType.Int).Value = hdActId;
				object result = command.ExecuteScalar();
            
				// No row means the act is unknown or removed, which denies access.
				if(result == null)
					return false;

				ticketId = int.Parse(result.ToString());
				// An act that belongs to no ticket is readable by any person.
				if (ticketId == -1)
					return true;
			}

			
			// Section roles, the current solver and approvers read every act of the ticket. The
			// applicant and their superiors see an act only when isApplicantTicket holds and
			// showApplicantAct reports the act as visible to the user.
			if (isOneOfTicket(connection, transaction, 
				personId, ticketId, true, true, true, false, true, true))
			{
				return true;
			}
			else if (isApplicantTicket(connection, transaction,
				personId, ticketId) && showApplicantAct(connection, transaction, hdActId))
			{
				return true;
			}
			return false;
        }//canReadAct()


		
		/// <summary>
		/// muze editovat uzivatel ?
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdActId"></param>
		/// <returns></returns>
		public static bool IsAuthorAndIsEditable(SqlConnection connection, SqlTransaction transaction,
			int personId, int hdActId)
		{
			// Passes only for the act's own author, on a non-removed act that belongs to a ticket
			// and whose liActKindId is not among the excluded kinds 1, 9 and 11.
			string cmdText =
			@"SELECT liActFromPersonId
				FROM tAct
				WHERE iActId = @iActId
					AND liActHdTicketId IS NOT NULL
					AND dActRemoved IS NULL
					AND liActFromPersonId = @iPersonId
					AND liActKindId NOT IN (1, 9, 11)
					";


			using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
			{
				command.Parameters.Add("@iActId", SqlDbType.Int).Value = hdActId;
				command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;

				object result = command.ExecuteScalar();
				if(result == null)
					return false;

				return true;
			}
		}//isAuthorAndIsEditable()

		
		/// <summary>
        /// muze menit zapis  uzivatel ?
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="ActId"></param>
		/// <returns></returns>
		public static bool IsOperatorManagerSolverAndIsEditable(SqlConnection connection, SqlTransaction transaction,
			int personId, int ActId)
		{
			// Fetches the ticket of an editable ticket act, with the same kind exclusions as
			// IsAuthorAndIsEditable but no author condition. A missing or excluded act returns
			// false before any role query runs.
			string cmdText =
            @"SELECT liActHdTicketId
				FROM tAct
				WHERE iActId = @iActId
					AND liActHdTicketId IS NOT NULL
					AND dActRemoved IS NULL
					AND liActKindId NOT IN (1, 9, 11)
					"; 


			using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
			{
				command.Parameters.Add("@iActId", SqlDbType.Int).Value = ActId;
				command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;

				object result = command.ExecuteScalar();
				if(result == null)
					return false;

				// The act's ticket then decides the rights: a section solver, operator, manager or
				// the ticket's current solver may change the act.
				return isOneOfTicket(connection, transaction, 
				personId, (int)result, true, true, true, false, true, false);
			}
		}//IsOperatorManagerSolverAndIsEditable()	
		
		
		/// <summary>
        /// uzivatel muze editovat work akci ?
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdActId"></param>
		/// <returns></returns>
		public static bool canEditWorkAct(SqlConnection connection, SqlTransaction transaction,
			int personId, int hdActId)
		{
			// The same author test as IsAuthorAndIsEditable, except that only kind 11 is excluded.
			// The author therefore passes here for acts of kinds 1 and 9 as well.
			string cmdText =
			@"SELECT liActFromPersonId
				FROM tAct
				WHERE iActId = @iActId
					AND liActHdTicketId IS NOT NULL
					AND dActRemoved IS NULL
					AND liActFromPersonId = @iPersonId
					AND liActKindId NOT IN (11)
					";

			using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
			{
				command.Parameters.Add("@iActId", SqlDbType.Int).Value = hdActId;
				command.Parameters.Add("@iPersonId", SqlDbType.Int).Value = personId;

				object result = command.ExecuteScalar();
				if(result == null)
					return false;

				return true;
			}
		}//canEditWorkAct()



		/// <summary>
		/// lze cist dokument
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdArticleId"></param>
		/// <returns></returns>
		public static bool canReadArticle(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdArticleId)
        {
			// The SELECT * yields a row when the article exists and the person either appears in
			// vArticleRead for it or holds a solver, operator or manager role in any non-removed
			// section, whichever section that is. The variable assignment before it produces no
			// result set, so ExecuteScalar reads the first row of SELECT *. The LEFT JOIN keeps
			// articles that have no tArticleKbSection row.
			string cmdText =
            @"DECLARE @iKbSectionId int

				SELECT @iKbSectionId = liArticleKbSectionKbSectionId
				FROM tArticleKbSection WHERE liArticleKbSectionArticleId = @ArticleId

				SELECT *
				FROM tArticle AS A LEFT JOIN tArticleKbSection AS AKB ON AKB.liArticleKbSectionArticleId=A.iArticleId
				WHERE A.iArticleId = @ArticleId
				AND (   EXISTS (SELECT *
								FROM vArticleRead
								WHERE liArticleReadArticleId = A.iArticleId AND liArticleReadPersonId = @PersonId)
						OR EXISTS (SELECT *
								FROM vHdSectionSolver AS HdSS INNER JOIN tHdSection AS HDS ON HDS.iHdSectionId = HdSS.liHdSectionSolverHdSectionId
								WHERE HdSS.liHdSectionSolverPersonId=@PersonId AND HDS.dHdSectionRemoved IS NULL)
						OR EXISTS (SELECT *
								FROM vHdSectionOperator AS HdSO INNER JOIN tHdSection AS HDS ON HDS.iHdSectionId = HdSO.liHdSectionOperatorHdSectionId
								WHERE HdSO.liHdSectionOperatorPersonId=@PersonId AND HDS.dHdSectionRemoved IS NULL)
						OR EXISTS (SELECT *
								FROM vHdSectionManager AS HdSM INNER JOIN tHdSection AS HDS ON HDS.iHdSectionId = HdSM.liHdSectionManagerHdSectionId
								WHERE HdSM.liHdSectionManagerPersonId=@PersonId AND HDS.dHdSectionRemoved IS NULL))
					";

			using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
			{
                command.Parameters.Add("@PersonId", SqlDbType.Int).Value = personId;
                command.Parameters.Add("@ArticleId", SqlDbType.Int).Value = hdArticleId;
                
                object result = command.ExecuteScalar();
				return (result == null ? false : true);
			}
		}//canReadArticle(...)



	


		/// <summary>
		/// muze cist a stahnout si dokument
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		/// <param name="personId"></param>
		/// <param name="hdDocumentId"></param>
		/// <returns></returns>
		public static bool canReadDocument(SqlConnection connection, SqlTransaction transaction,
            int personId, int hdDocumentId)
        {
			int actId;
			int articleId;

			// A document hangs on an act, an article, or neither. Missing links are mapped to -1
			// so that both columns parse as ints below.
			string cmdText =
            @"SELECT
						liActId = CASE WHEN liDocumentActId IS NULL THEN -1 ELSE liDocumentActId END,
						liArticleId = CASE WHEN liDocumentArticleId IS NULL THEN -1 ELSE liDocumentArticleId END
					FROM tDocument
					WHERE iDocumentId = @iDocumentId
					";

			using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
			{
				command.Parameters.Add("@iDocumentId", SqlDbType.Int).Value = hdDocumentId;
				   
				using (SqlDataReader reader = command.ExecuteReader())
				{
					// An unknown document id denies access before any row is read.
					if (!reader.HasRows)
						return false;
					reader.Read();
					
					// The columns are read by position: 0 is the act link and 1 is the article
					// link, in the order the SELECT lists them.
					actId = int.Parse(reader[0].ToString());
					articleId = int.Parse(reader[1].ToString());
					reader.Close();
				}
			}

			// When both links are set, the act link wins. A document with neither link is denied.
			if (actId != -1)
				return canReadAct(connection, transaction, personId, actId);
			else if (articleId != -1)
				return canReadArticle(connection, transaction, personId, articleId);
			
			return false;
		}//canReadDocument(...)




		/// <summary>
        /// Returns boolean value if the user is in a role with the team managers behavior
        /// </summary>
        /// <param name="connection">open SqlConnection</param>
        /// <param name="transaction">an existing SqlTransaction, can be null</param>
        /// <param name="personId">person with id must exist in tPerson</param>
        /// <returns></returns>
        public static bool isTeamManager(SqlConnection connection, SqlTransaction transaction, 
                int personId)
        {
            // True when any role assigned to the person through tRolePerson has the team-managers
            // behaviour id.
            string cmdText = @"
                SELECT 1
                FROM tRolePerson RP
                JOIN tRole R ON R.iRoleId = RP.liRolePersonRoleId
                WHERE R.RoleBehaviorId = @RoleBehavior AND liRolePersonPersonId = @PersonId
                ";

            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                // The behaviour id comes from RoleBehavior.TeamManagers and is bound as an int
                // parameter.
                command.Parameters.Add("@RoleBehavior", SqlDbType.Int).Value = RoleBehavior.TeamManagers;
                command.Parameters.AddWithValue("@PersonId", personId);

                object result = command.ExecuteScalar();
                if (result != null)
                    return true;
                else 
                    return false;
            }
        }


        /// <summary>
        /// Je clovek podrizeny danemu managerovi?
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="ManagerPersonId"></param>
        /// <param name="SubordinatePersonId"></param>
        /// <returns></returns>
        public static bool isSubordinate(SqlConnection connection, SqlTransaction transaction, 
            int ManagerPersonId, int SubordinatePersonId)
        {
            // The CTE's anchor row pairs every person with themself. Without this guard, every
            // person would count as their own subordinate.
            if (ManagerPersonId == SubordinatePersonId) //Clovek nemuze byt svym vlastnim manazerem
                return false;

            // SeniorId is the manager and JuniorId the subordinate at any depth. Example: with 9
            // reporting to 7 and 7 to 5, isSubordinate(5, 9) finds the row (5,9,3), and
            // isSubordinate(9, 5) finds nothing.
            string cmdText = @"
                WITH Managers(SeniorId, JuniorId, [Level]) -- Stromy nadrizeni - podrizeni
                AS
                (
                    SELECT iPersonId, iPersonId, 1
                    FROM tPerson

                    UNION ALL

                    SELECT SeniorId, iPersonId, [Level] + 1
                    FROM Managers
                    JOIN tPerson ON JuniorId = liPersonManagerPersonId
                    WHERE [Level] < 80 --Maximalni hloubka 80 urovni, zabezpeceni proti zacykleni pri smycce v opravneni
                )
                SELECT * FROM Managers WHERE SeniorId = @SeniorId AND JuniorId = @JuniorId
                OPTION (MAXRECURSION 80)
                ";

            using (SqlCommand command = new SqlCommand(cmdText, connection, transaction))
            {
                command.Parameters.AddWithValue("@SeniorId", ManagerPersonId);
                command.Parameters.AddWithValue("@JuniorId", SubordinatePersonId);

                // A single row means the pair exists in the hierarchy. If cycles produce several
                // rows, the result is unchanged.
                object result = command.ExecuteScalar();
                if (result != null)
                    return true;
                else
                    return false;
            }
        }
    }//class Rights
}//namespace Mimerex.HD
