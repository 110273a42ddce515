/*
 * Loads received-message rules from the ReceivedMessageRule table through Dapper, for a read-only
 * details view and for an edit form. ReceivedMessageRuleDetailsModel.Get joins the section table
 * to show a section name. ReceivedMessageRuleEditModel.Get reads the raw section id and the mail
 * fields. Validate runs on a posted edit model, queries the database once for name uniqueness, and
 * records every failed check in the ModelStateDictionary before it returns the overall validity.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Resources;
using Dapper;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Mvc.Localization;
using Mimerex.API;


namespace Mimerex.WebApp.Models.ReceivedMessageRules
{
    /// <summary>
    /// Flat read model whose property names match the columns selected in Get, which is how Dapper
    /// fills them.
    /// </summary>
    public class ReceivedMessageRuleDetailsModel
    {
        public int id { get; set; }
        public string RuleName { get; set; }
        public string SubjectCondition { get; set; }
        public string BodyCondition { get; set; }

        public string SenderCondition { get; set; }

        public string ReceiverCondition { get; set; }

        public bool SendMessage { get; set; }

        public string MailTo { get; set; }

        public bool MoveRequestToService { get; set; }

        /// <summary>
        /// Filled from the joined section row; stays null when the rule has no MoveToSectionId or
        /// no section matches it.
        /// </summary>
        public string sHdSectionShort { get; set; }

        public bool ResolveRequest { get; set; }

        public bool DeleteRequest { get; set; }

        public int OrderNum { get; set; }

        public ReceivedMessageRuleDetailsModel()
        {
            id = 0;
            RuleName = Localization.Removed_1;
        }

        public static ReceivedMessageRuleDetailsModel Get(int messageRuleId)
        {
            using (ScopeInfo info = ConnectionScope.Get())
            {
                // SingleOrDefault yields null when no row has the id, and throws if more than one
                // row matches.
                var messageRuleModel = info.Connection.Query<ReceivedMessageRuleDetailsModel>(@"SELECT id
      ,RuleName
      ,SubjectCondition
      ,BodyCondition
      ,SenderCondition
      ,ReceiverCondition
      ,SendMessage
      ,MailTo
      ,MoveRequestToService
      ,sHdSectionShort
      ,ResolveRequest
      ,DeleteRequest
      ,OrderNum
  FROM ReceivedMessageRule
  LEFT JOIN tHdSection ON MoveToSectionId = iHdSectionId
  WHERE id = @ruleId",
  new { ruleId = messageRuleId}, info.Transaction).SingleOrDefault();

                // A missing rule is not reported as null: the caller gets a model with id 0 and a
                // not-found message as its name.
                if (messageRuleModel == null)
                {
                    var result = new ReceivedMessageRuleDetailsModel { RuleName = Localization.RecordDoesNotExist };
                    return result;
                }
                return messageRuleModel;
            }
        }
    }

    /// <summary>
    /// Reuses the ReceivedMessageRule properties; RuleName is overridden only to attach the
    /// Required attribute.
    /// </summary>
    public class ReceivedMessageRuleEditModel : ReceivedMessageRule
    {
        [Required]
        public override string RuleName { get => base.RuleName; set => base.RuleName = value; }

        public ReceivedMessageRuleEditModel()
        {

        }

        public static ReceivedMessageRuleEditModel Get(int messageRuleId)
        {
            // Id 0 stands for a new rule, so an empty model is returned without opening a
            // connection.
            if (messageRuleId == 0)
            {
                return new ReceivedMessageRuleEditModel();
            }

            using (ScopeInfo info = ConnectionScope.Get())
            {
                var messageRuleModel = info.Connection.Query<ReceivedMessageRuleEditModel>(@"SELECT id
      ,OrderNum
      ,RuleName
      ,SubjectCondition
      ,BodyCondition
      ,SenderCondition
      ,ReceiverCondition
      ,SendMessage
      ,MailTo
      ,MailSubject
      ,MailText
      ,MoveRequestToService
      ,MoveToSectionId
      ,ResolveRequest
      ,DeleteRequest
  FROM ReceivedMessageRule
  WHERE id = @ruleId",
  new { ruleId = messageRuleId }, info.Transaction).SingleOrDefault();

                // Unlike the details model, this returns null when no row has the id.
                return messageRuleModel;
            }
        }

        /// <summary>
        /// True when another rule (of another id) already has this name.
        /// </summary>
        internal static bool IsNameTaken(int id, string ruleName)
        {
            using (ScopeInfo info = ConnectionScope.Get())
            {
                // Excluding the rule's own id lets an existing rule keep its name on save; for a
                // new rule with id 0, any row with an id other than 0 counts.
                return info.Connection.ExecuteScalar<int>("SELECT COUNT(*) FROM ReceivedMessageRule WHERE RuleName = @ruleName AND id <> @id", new { ruleName, id }, info.Transaction) > 0;
            }
        }

        internal bool Validate(Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary modelState)
        {
            if (IsNameTaken(id, RuleName))
            {
                modelState.AddModelError(nameof(RuleName), Localization.MessageRuleNameAlreadyTaken);
            }

            // Checks do not stop at the first failure, so all errors are added and can be shown
            // together.
            if (string.IsNullOrEmpty(RuleName))
            {
                modelState.AddModelError(nameof(RuleName), Localization.FillInThisField);
            }

            // Only null counts as missing, so an empty-string condition passes; when all four are
            // null, the same message is attached to each field.
            if (SubjectCondition == null && BodyCondition == null && SenderCondition == null && ReceiverCondition == null)
            {
                modelState.AddModelError(nameof(SubjectCondition), Localization.FillAtLeastOneFieldInSectionConditions);
                modelState.AddModelError(nameof(BodyCondition), Localization.FillAtLeastOneFieldInSectionConditions);
                modelState.AddModelError(nameof(SenderCondition), Localization.FillAtLeastOneFieldInSectionConditions);
                modelState.AddModelError(nameof(ReceiverCondition), Localization.FillAtLeastOneFieldInSectionConditions);
            }

            if(SendMessage)
            {
                if(MailTo == null)
                {
                    modelState.AddModelError(nameof(MailTo), Localization.FillInThisField);
                }

                if (MailSubject == null)
                {
                    modelState.AddModelError(nameof(MailSubject), Localization.FillInThisField);
                }

                if(MailText == null)
                {
                    modelState.AddModelError(nameof(MailText), Localization.FillInThisField);
                }
            }

            if (MoveRequestToService)
            {
                // A null id and a zero or negative id are both treated as no section chosen.
                if(MoveToSectionId == null || MoveToSectionId <= 0)
                {
                    modelState.AddModelError(nameof(MoveToSectionId), Localization.FillInThisField);
                }
            }

            // IsValid also reflects errors already in the dictionary, such as binding errors, not
            // only the ones added above.
            return modelState.IsValid;
        }
    }
}
