/*
 * Carries an article's string id, name, icon, annotation, text, optional preview HTML, URL and
 * modification time.
 */
using System;

namespace Mimerex.API.Common.Model;

public class ExternalArticleModel
{
  public string Id { get; set; }
  public string Name { get; set; }
  public string Icon { get; set; }
  public string Annotation { get; set; }
  public string Text { get; set; }
  public string? PreviewHtml { get; set; }
  public string Url { get; set; }
  public DateTime Modified { get; set; }
}
