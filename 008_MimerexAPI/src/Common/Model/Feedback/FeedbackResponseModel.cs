/*
 * One submitted set of feedback answers: form Guid, person, answers as raw JSON text, submission
 * time.
 */
using System;

namespace Mimerex.API.Common.Model.Feedback;

public class FeedbackResponseModel
{
    public int Id { get; set; }
    public Guid FormGuid { get; set; }
    public int PersonId { get; set; }
    public string AnswersJson { get; set; } = string.Empty;
    public DateTime SubmittedDate { get; set; }
}
